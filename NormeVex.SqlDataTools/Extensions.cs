using System;
using System.Linq;

using Data = System.Data;
using MM = MySql.Data.MySqlClient;

namespace NormeVex.SqlDataTools
{
  /// <summary>
  /// This is a static class that holds extension methods associated with ado.net.
  /// </summary>
  public static class Extensions
  {
    /// <summary>
    /// This is a generic extension of the ado.net MySql.Data.MySqlClient.MySqlDataReader.GetFieldValue(), but it allows for the value of the field to be null.
    /// </summary>
    /// <typeparam name="T">Type of return value.  If the value in the MySql.Data.MySqlClient.MySqlDataReader is not value, the function will throw an error.</typeparam>
    /// <param name="reader">MySqlDataReader from which to get the value.</param>
    /// <param name="index">Index in the Reader the field is in.</param>
    /// <returns>Value of the field in the reader as a variable of type T.</returns>
    public static T Get<T>(this MM.MySqlDataReader reader, int index)
    {
      // For value types a null field returns default(T), so an int column holding NULL reads as 0
      // and cannot be told apart from a stored 0; use GetNullable when that difference matters.
      return reader.IsDBNull(index) ? default(T) : reader.GetFieldValue<T>(index);
    }

    /// <summary>
    /// This is a generic extension of the ado.net MySql.Data.MySqlClient.MySqlDataReader.GetFieldValue(), but it allows for the value of the field to be null.
    /// </summary>
    /// <typeparam name="T">Type of return value.  This type must be a struct as the functon will try to convert the value into a nullable struct.</typeparam>
    /// <param name="reader">MySqlDataReader from which to get the value.</param>
    /// <param name="index">Index in the Reader the field is in.</param>
    /// <returns>Value of the field in the reader as a nullable version of variable of type T.</returns>
    public static T? GetNullable<T>(this MM.MySqlDataReader reader, int index) where T : struct
    {
      // The null check must come first because GetFieldValue is never called on a DB null field; a
      // null field yields an empty T? rather than default(T), so an integer column holding NULL
      // returns null, not 0.
      return reader.IsDBNull(index) ? default(T?) : reader.GetFieldValue<T>(index);
    }
  }
}
