using System;
using System.Data;

namespace TelteTo.DAL
{
    public class QueryParameter
    {
        public DbType DbType { get; set; }
        public String Name { get; set; }
        public IComparable Value { get; set; }

        public QueryParameter(DbType type, String name, IComparable val) {
            DbType = type;
            Name = name;
            Value = val;
        }

        public bool HasValue {
            get {
                return Value != null;
            }
        }

        public String StringValue {
            get {
                return (String)Value;
            }
        }
    }
}
