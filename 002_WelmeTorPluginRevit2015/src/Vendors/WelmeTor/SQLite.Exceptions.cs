/*
 * Exception types for SQLite failures that carry the SQLite result code. Their constructors are
 * protected, so instances come from the static New factories. The not-null variant can also expose
 * which mapped non-nullable columns hold null on the offending object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite3 = global::SQLite.SQLite3;
using TableMapping = global::SQLite.TableMapping;

namespace WelmeTor.SQLite
{
  public class SQLiteException : System.Exception
  {
    public SQLite3.Result Result { get; private set; }

    protected SQLiteException(SQLite3.Result r, string message)
        : base(message)
    {
      Result = r;
    }

    public static SQLiteException New(SQLite3.Result r, string message)
    {
      return new SQLiteException(r, message);
    }
  }

  public class NotNullConstraintViolationException : SQLiteException
  {
    public IEnumerable<TableMapping.Column> Columns { get; protected set; }

    protected NotNullConstraintViolationException(SQLite3.Result r, string message)
      : this(r, message, null, null)
    {

    }

    protected NotNullConstraintViolationException(SQLite3.Result r, string message, TableMapping mapping, object obj)
      : base(r, message)
    {
      if (mapping != null && obj != null)
      {
        // This is a deferred LINQ query, evaluated on each enumeration against obj's current
        // values. Columns stays null when mapping or obj is null. For example, an object whose
        // non-nullable Name column is null yields just that column.
        this.Columns = from c in mapping.Columns
                       where !c.IsNullable && c.GetValue(obj) == null
                       select c;
      }
    }

    /// <summary>
    /// "new" hides the base New, so calling New on this type returns the derived type with Columns
    /// left null.
    /// </summary>
    public static new NotNullConstraintViolationException New(SQLite3.Result r, string message)
    {
      return new NotNullConstraintViolationException(r, message);
    }

    public static NotNullConstraintViolationException New(SQLite3.Result r, string message, TableMapping mapping, object obj)
    {
      return new NotNullConstraintViolationException(r, message, mapping, obj);
    }

    /// <summary>
    /// Wraps an existing exception by copying its Result and Message. Its stack trace is not kept,
    /// and it is not attached as the inner exception.
    /// </summary>
    public static NotNullConstraintViolationException New(SQLiteException exception, TableMapping mapping, object obj)
    {
      return new NotNullConstraintViolationException(exception.Result, exception.Message, mapping, obj);
    }
  }
}
