namespace SdlDatabaseStructs
{
    /// <summary>
    /// The enums of the database structures; BookmarkClass.Statement.cs imports them statically and uses none.
    /// </summary>
    public static class Enums
    {
    }
}
