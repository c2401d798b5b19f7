namespace StringResources
{
    /// <summary>
    /// The program's hidden string table. Its data is not part of this source, so every entry reads as empty.
    /// </summary>
    public static class StringTable
    {
        public static string GetString(int id)
        {
            return string.Empty;
        }
    }
}
