/*
 * Tree node icon indices and the folder actions a menu offers.
 */
namespace Ralralin.Utility_classes
{
    public enum NodeImageIndex
    {
        folder,
        testFile,
        defFolder
    }

    public enum FolderMenuAction
    {
        none,
        create,
        rename,
        suppress
    }
}
