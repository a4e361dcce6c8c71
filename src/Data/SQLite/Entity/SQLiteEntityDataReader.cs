/*
 * Wraps a store reader and converts each non-null value to the CLR type of its column's primitive
 * kind, taken by ordinal from resultTypes. GetFieldType and GetValue both read the kind through
 * GetTypeKind, so the type they report and the value they return agree. Columns with no known kind
 * pass through with the store reader's own type and value.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Devart.Common.Entity;

namespace Devart.Data.SQLite.Entity
{
  internal class SQLiteEntityCommandSettings : EntityCommandSettings
  {
    public static readonly SQLiteEntityCommandSettings Default = new SQLiteEntityCommandSettings();
  }

  /// <summary>
  /// SQLite hands back integers, reals, text and blobs; EF6 casts each value to its column's type,
  /// so the values are converted to the result types first.
  /// </summary>
  internal class SQLiteEntityDataReader : EntityDataReaderBase
  {
    /// <summary>
    /// May be null, shorter than the column count, or hold null entries; such ordinals get kind
    /// Default.
    /// </summary>
    private List<ITypeDescriptor> resultTypes;

    public SQLiteEntityDataReader(DbDataReader reader, List<ITypeDescriptor> resultTypes)
      : base(reader)
    {
      this.resultTypes = resultTypes;
    }

    private PrimitiveTypeKind GetTypeKind(int ordinal)
    {
      if (resultTypes == null || ordinal >= resultTypes.Count || resultTypes[ordinal] == null)
        return PrimitiveTypeKind.Default;
      return resultTypes[ordinal].GetTypeKind();
    }

    public override Type GetFieldType(int ordinal)
    {
      // Default, or any kind with no entry in GetClrType, falls back to the store reader's own
      // field type.
      return GetClrType(GetTypeKind(ordinal)) ?? base.GetFieldType(ordinal);
    }

    public override object GetValue(int ordinal)
    {
      object value = GetStoreReader().GetValue(ordinal);
      // DBNull is returned unchanged, because Convert.ChangeType cannot turn it into a value type.
      if (value is DBNull)
        return value;
      switch (GetTypeKind(ordinal))
      {
        case PrimitiveTypeKind.Guid:
          // A blob is read with the Guid byte-array constructor, which needs exactly 16 bytes; any
          // other value is parsed as text.
          return value is byte[] ? new Guid((byte[])value) : Guid.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
        case PrimitiveTypeKind.Time:
          return TimeSpan.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        case PrimitiveTypeKind.DateTimeOffset:
          return DateTimeOffset.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        case PrimitiveTypeKind.Binary:
        case PrimitiveTypeKind.Default:
          return value;
      }
      // Every other kind is converted with Convert.ChangeType. For example, a store value of 1
      // becomes true for a Boolean column, and 300 in a Byte column throws OverflowException.
      return Convert.ChangeType(value, GetClrType(GetTypeKind(ordinal)), CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns null for Default and for any kind not listed.
    /// </summary>
    private static Type GetClrType(PrimitiveTypeKind kind)
    {
      switch (kind)
      {
        case PrimitiveTypeKind.Binary:
          return typeof(byte[]);
        case PrimitiveTypeKind.Boolean:
          return typeof(bool);
        case PrimitiveTypeKind.Byte:
          return typeof(byte);
        case PrimitiveTypeKind.DateTime:
          return typeof(DateTime);
        case PrimitiveTypeKind.Decimal:
          return typeof(decimal);
        case PrimitiveTypeKind.Double:
          return typeof(double);
        case PrimitiveTypeKind.Guid:
          return typeof(Guid);
        case PrimitiveTypeKind.Single:
          return typeof(float);
        case PrimitiveTypeKind.SByte:
          return typeof(sbyte);
        case PrimitiveTypeKind.Int16:
          return typeof(short);
        case PrimitiveTypeKind.Int32:
          return typeof(int);
        case PrimitiveTypeKind.Int64:
          return typeof(long);
        case PrimitiveTypeKind.String:
          return typeof(string);
        case PrimitiveTypeKind.Time:
          return typeof(TimeSpan);
        case PrimitiveTypeKind.DateTimeOffset:
          return typeof(DateTimeOffset);
        default:
          return null;
      }
    }
  }
}
