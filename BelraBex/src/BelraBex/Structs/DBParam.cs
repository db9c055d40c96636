using System.Data;

namespace BelraBex.Structs
{
    /// <summary>A parameter of an SQL command.</summary>
    public struct DBParam
    {
        public string Name;
        public DbType DBType;
        public object Value;
    }
}
