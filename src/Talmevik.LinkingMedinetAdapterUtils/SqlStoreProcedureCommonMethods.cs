/*
 * Builds SqlParameter objects, taking the SqlDbType from the CLR type or from the caller. Every
 * overload ends in the four-argument one, which sets the size and the value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Talmevik.LinkingMedinetAdapterUtils
{
    public static class SqlStoreProcedureCommonMethods
    {
        private static readonly Dictionary<Type, SqlDbType> SqlDbTypes = new Dictionary<Type, SqlDbType>
        {
            { typeof(Guid), SqlDbType.UniqueIdentifier },
            { typeof(DateTime), SqlDbType.DateTime },
            { typeof(bool), SqlDbType.Bit },
            { typeof(byte), SqlDbType.TinyInt },
            { typeof(short), SqlDbType.SmallInt },
            { typeof(int), SqlDbType.Int },
            { typeof(long), SqlDbType.BigInt },
            { typeof(double), SqlDbType.Float }
        };

        public static SqlParameter CreateSqlParameter<T>(string name, T value)
        {
            // Nullable types are looked up by their underlying type, so int? gives Int. Any type
            // missing from the table, string included, makes the lookup throw
            // KeyNotFoundException, so strings need the sized overload.
            return CreateSqlParameter(name, value, SqlDbTypes[Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T)], 0);
        }

        public static SqlParameter CreateSqlParameter(string name, string value, int size)
        {
            return CreateSqlParameter(name, value, SqlDbType.NVarChar, size);
        }

        public static SqlParameter CreateSqlParameter(string name, object value, SqlDbType type)
        {
            return CreateSqlParameter(name, value, type, 0);
        }

        public static SqlParameter CreateSqlParameter(string name, object value, SqlDbType type, int size)
        {
            SqlParameter parameter = new SqlParameter(name, type);
            // Sizes over 4000, the largest fixed nvarchar length, or exactly -1 become -1, which
            // means max. Sizes from 1 to 4000 are kept, and 0 or other negatives leave Size unset.
            // For example, 5000 gives -1 and 50 gives 50.
            if (size > 4000 || size == -1)
            {
                parameter.Size = -1;
            }
            else if (size > 0)
            {
                parameter.Size = size;
            }
            // A null Value counts as not supplied, so null is sent as DBNull.Value, which is SQL
            // NULL.
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }
    }
}
