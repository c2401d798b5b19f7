namespace Ralralin.Pref
{
    /// <summary>
    /// Flag values, so categories can be combined with bitwise OR; zero means keep the category
    /// shown now.
    /// </summary>
    public enum PrefCategories : uint
    {
        CuurentCategory   = 0x00000,  /* to open preferences form on currenly displayed category */ 
        Generalities = 0x00001,
        Printing     = 0x00002,
        Capture      = 0x00004,
        Play         = 0x00008,
        TimeEvents   = 0x00010,
        Measures     = 0x00020,
        Pressures    = 0x00040,
        VideoScreen  = 0x00080
    }
}
