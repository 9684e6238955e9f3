namespace CydaRio.UserLocalParams
{
    /// <summary>
    /// One database connection in the list that DBConnInfoManager_Form edits.
    /// </summary>
    public class DbConnInfo
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public string Server { get; set; }
        public string Database { get; set; }
        public bool IsHidden { get; set; }
    }
}
