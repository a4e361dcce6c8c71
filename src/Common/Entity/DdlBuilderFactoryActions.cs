/*
 * Action objects that each describe one schema or data change: dropping a table, key, constraint
 * or index, setting a named option, or inserting, updating or deleting rows. Each class passes a
 * fixed ActionKind to its base constructor. Through AcceptVisitor, each one hands itself to the
 * matching IActionVisitor method, so a generator dispatches on the concrete type without casts.
 * All but DbOptionAction hide their constructor and expose a static Create marked obsolete in
 * favour of DbActionFactory. The four drop actions also answer ISchemaNamed through explicit
 * members that return the same stored values as their public accessors.
 */
using System;
using System.Collections.Generic;

namespace Devart.Common.Entity
{
  /// <summary>
  /// Kind DropTable, visited through VisitDropTable. Holds a temporary-table flag plus a quoted
  /// schema name and unquoted schema and object names, each set independently; nothing here derives
  /// one name from another.
  /// </summary>
  internal class DbTableAction : ActionBase, ISchemaNamed
  {
    private bool isTemporary;
    private string schemaName;
    private string unquotedSchemaName;
    private string unquotedObjectName;

    /// <summary>
    /// The constructor is protected, so code outside the class hierarchy can obtain an instance
    /// only through Create.
    /// </summary>
    protected DbTableAction()
      : base(ActionKind.DropTable)
    { }

    /// <summary>
    /// The attribute leaves Create callable but steers new callers to DbActionFactory, which is
    /// expected to fill in the names after creation.
    /// </summary>
    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbTableAction Create()
    {
      return new DbTableAction();
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.VisitDropTable(this);
    }

    public bool GetIsTemporary()
    {
      return isTemporary;
    }

    public void SetIsTemporary(bool value)
    {
      isTemporary = value;
    }

    public string GetSchemaName()
    {
      return schemaName;
    }

    /// <summary>
    /// The explicit ISchemaNamed members forward to the public getters, so both views of the action
    /// always report the same value.
    /// </summary>
    string ISchemaNamed.GetSchemaName()
    {
      return GetSchemaName();
    }

    public void SetSchemaName(string value)
    {
      schemaName = value;
    }

    public string GetUnquotedSchemaName()
    {
      return unquotedSchemaName;
    }

    string ISchemaNamed.GetUnquotedSchemaName()
    {
      return GetUnquotedSchemaName();
    }

    public void SetUnquotedSchemaName(string value)
    {
      unquotedSchemaName = value;
    }

    public string GetUnquotedObjectName()
    {
      return unquotedObjectName;
    }

    string ISchemaNamed.GetUnquotedObjectName()
    {
      return GetUnquotedObjectName();
    }

    public void SetUnquotedObjectName(string value)
    {
      unquotedObjectName = value;
    }
  }

  /// <summary>
  /// Kind SimpleName, built on OptionsActionBase. Carries a name with an enabled flag and is
  /// visited through the general Visit overload rather than a dedicated method.
  /// </summary>
  internal class DbSimpleNameAction : OptionsActionBase
  {
    private bool isEnabled;
    private string name;

    protected DbSimpleNameAction()
      : base(ActionKind.SimpleName)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbSimpleNameAction Create()
    {
      return new DbSimpleNameAction();
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public bool GetIsEnabled()
    {
      return isEnabled;
    }

    public void SetIsEnabled(bool value)
    {
      isEnabled = value;
    }

    public string GetName()
    {
      return name;
    }

    public void SetName(string value)
    {
      name = value;
    }
  }

  /// <summary>
  /// Kind DropKey, visited through VisitDropKey. Unlike DbTableAction, it keeps its names in
  /// auto-properties; UnquotedColumns stays null until a caller assigns a list.
  /// </summary>
  internal class DbDropKeyConstraintAction : ObjectAction, ISchemaNamed
  {
    protected DbDropKeyConstraintAction()
      : base(ActionKind.DropKey)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbDropKeyConstraintAction Create()
    {
      return new DbDropKeyConstraintAction();
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.VisitDropKey(this);
    }

    /// <summary>
    /// The assigned list is stored by reference, so later changes made by the caller show through
    /// this property.
    /// </summary>
    public List<string> UnquotedColumns { get; set; }

    public string SchemaName { get; set; }

    string ISchemaNamed.GetSchemaName()
    {
      return SchemaName;
    }

    public string UnquotedSchemaName { get; set; }

    string ISchemaNamed.GetUnquotedSchemaName()
    {
      return UnquotedSchemaName;
    }

    public string UnquotedObjectName { get; set; }

    string ISchemaNamed.GetUnquotedObjectName()
    {
      return UnquotedObjectName;
    }
  }

  /// <summary>
  /// Kind DropConstraint. It calls VisitDrop, the same method name DbDropIndexAction uses, so the
  /// visitor's overloads select the handler by the static type of the argument.
  /// </summary>
  internal class DbDropConstraintAction : ObjectAction, ISchemaNamed
  {
    protected DbDropConstraintAction()
      : base(ActionKind.DropConstraint)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbDropConstraintAction Create()
    {
      return new DbDropConstraintAction();
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.VisitDrop(this);
    }

    public string SchemaName { get; set; }

    string ISchemaNamed.GetSchemaName()
    {
      return SchemaName;
    }

    public string UnquotedSchemaName { get; set; }

    string ISchemaNamed.GetUnquotedSchemaName()
    {
      return UnquotedSchemaName;
    }

    public string UnquotedObjectName { get; set; }

    string ISchemaNamed.GetUnquotedObjectName()
    {
      return UnquotedObjectName;
    }
  }

  /// <summary>
  /// Kind DropIndex, visited through VisitDrop. ifExists starts false, so a drop without the flag
  /// is emitted unconditionally by generators that read it.
  /// </summary>
  internal class DbDropIndexAction : ObjectAction, ISchemaNamed
  {
    private bool ifExists;
    private List<string> columnNames;
    private string schemaName;
    private string unquotedSchemaName;
    private string unquotedObjectName;

    protected DbDropIndexAction()
      : base(ActionKind.DropIndex)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbDropIndexAction Create()
    {
      return new DbDropIndexAction();
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.VisitDrop(this);
    }

    public bool GetIfExists()
    {
      return ifExists;
    }

    public void SetIfExists(bool value)
    {
      ifExists = value;
    }

    public List<string> GetColumnNames()
    {
      return columnNames;
    }

    /// <summary>
    /// The list is kept by reference, not copied; a null value is stored as is.
    /// </summary>
    public void SetColumnNames(List<string> value)
    {
      columnNames = value;
    }

    public string GetSchemaName()
    {
      return schemaName;
    }

    string ISchemaNamed.GetSchemaName()
    {
      return GetSchemaName();
    }

    public void SetSchemaName(string value)
    {
      schemaName = value;
    }

    public string GetUnquotedSchemaName()
    {
      return unquotedSchemaName;
    }

    string ISchemaNamed.GetUnquotedSchemaName()
    {
      return GetUnquotedSchemaName();
    }

    public void SetUnquotedSchemaName(string value)
    {
      unquotedSchemaName = value;
    }

    public string GetUnquotedObjectName()
    {
      return unquotedObjectName;
    }

    string ISchemaNamed.GetUnquotedObjectName()
    {
      return GetUnquotedObjectName();
    }

    public void SetUnquotedObjectName(string value)
    {
      unquotedObjectName = value;
    }
  }

  /// <summary>
  /// Kind Option. This is the one action here with a public constructor, and it is sealed, so it
  /// can be created directly without the factory.
  /// </summary>
  internal sealed class DbOptionAction : ScriptAction
  {
    private string name;
    private bool isActive;

    public DbOptionAction()
      : base(ActionKind.Option)
    { }

    public string GetName()
    {
      return name;
    }

    public void SetName(string value)
    {
      name = value;
    }

    public bool GetIsActive()
    {
      return isActive;
    }

    public void SetIsActive(bool value)
    {
      isActive = value;
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }
  }

  /// <summary>
  /// Column names are held in columns, and one value per row and column in the two-dimensional
  /// values array. No check ties their sizes together.
  /// </summary>
  internal class DbInsertDataAction : ListAction
  {
    private string[] columns;
    private string[,] values;

    protected DbInsertDataAction()
      : base(ActionKind.InsertData)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbInsertDataAction Create()
    {
      return new DbInsertDataAction();
    }

    public string[] GetColumns()
    {
      return columns;
    }

    /// <summary>
    /// The array is stored by reference; later edits to the caller's array change what this action
    /// reports.
    /// </summary>
    public void SetColumns(string[] value)
    {
      columns = value;
    }

    public string[,] GetValues()
    {
      return values;
    }

    public void SetValues(string[,] value)
    {
      values = value;
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }
  }

  /// <summary>
  /// Kind UpdateData. Holds two independent column/value pairs, one for keys and one for updated
  /// columns, each with a two-dimensional value array; nothing here checks that the key and update
  /// arrays agree in size.
  /// </summary>
  internal class DbUpdateDataAction : ListAction
  {
    private string[] keyColumns;
    private string[,] keyValues;
    private string[] updateColumns;
    private string[,] updateValues;

    protected DbUpdateDataAction()
      : base(ActionKind.UpdateData)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbUpdateDataAction Create()
    {
      return new DbUpdateDataAction();
    }

    public string[] GetKeyColumns()
    {
      return keyColumns;
    }

    public void SetKeyColumns(string[] value)
    {
      keyColumns = value;
    }

    public string[,] GetKeyValues()
    {
      return keyValues;
    }

    public void SetKeyValues(string[,] value)
    {
      keyValues = value;
    }

    public string[] GetUpdateColumns()
    {
      return updateColumns;
    }

    public void SetUpdateColumns(string[] value)
    {
      updateColumns = value;
    }

    public string[,] GetUpdateValues()
    {
      return updateValues;
    }

    public void SetUpdateValues(string[,] value)
    {
      updateValues = value;
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }
  }

  /// <summary>
  /// Kind DeleteData. Holds only key columns and a two-dimensional array of key values, with no
  /// check that their sizes match.
  /// </summary>
  internal class DbDeleteDataAction : ListAction
  {
    private string[] deleteKeyColumns;
    private string[,] deleteKeyValues;

    protected DbDeleteDataAction()
      : base(ActionKind.DeleteData)
    { }

    [Obsolete("Do not use this constructor explicitly. Use DbActionFactory for creating an instance of this class.")]
    public static DbDeleteDataAction Create()
    {
      return new DbDeleteDataAction();
    }

    public string[] GetDeleteKeyColumns()
    {
      return deleteKeyColumns;
    }

    public void SetDeleteKeyColumns(string[] value)
    {
      deleteKeyColumns = value;
    }

    public string[,] GetDeleteKeyValues()
    {
      return deleteKeyValues;
    }

    public void SetDeleteKeyValues(string[,] value)
    {
      deleteKeyValues = value;
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }
  }
}
