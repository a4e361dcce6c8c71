/*
 * Describes schema changes as actions. Each action records its kind and target table, and
 * subclasses implement AcceptVisitor to call the IActionVisitor method for their kind, so a
 * generator can walk a list of actions by dispatching each one in turn.
 */
namespace Devart.Common.Entity
{
  /// <summary>
  /// Each member pairs with one method of IActionVisitor, listed in the same order.
  /// </summary>
  internal enum ActionKind
  {
    DropTable,
    SimpleName,
    DropKey,
    DropConstraint,
    DropIndex,
    Option,
    InsertData,
    UpdateData,
    DeleteData,
    CreateTable,
    AddColumn,
    AlterColumn,
    RenameColumn,
    DropColumn,
    MoveTable,
    AddConstraint,
    AddKey,
    CreateIndex,
    RenameIndex,
    Script
  }

  /// <summary>
  /// Gives a schema name both as written and unquoted, plus the unquoted object name.
  /// </summary>
  internal interface ISchemaNamed
  {
    string GetSchemaName();

    string GetUnquotedSchemaName();

    string GetUnquotedObjectName();
  }

  /// <summary>
  /// Several methods share the name Visit or VisitDrop and are told apart only by the action type
  /// passed in.
  /// </summary>
  internal interface IActionVisitor
  {
    void VisitDropTable(DbTableAction action);

    void Visit(DbSimpleNameAction action);

    void VisitDropKey(DbDropKeyConstraintAction action);

    void VisitDrop(DbDropConstraintAction action);

    void VisitDrop(DbDropIndexAction action);

    void Visit(DbOptionAction action);

    void Visit(DbInsertDataAction action);

    void Visit(DbUpdateDataAction action);

    void Visit(DbDeleteDataAction action);

    void GenerateCreateTable(DbCreateTableAction action);

    void GenerateAddColumn(DbAddColumnAction action);

    void GenerateAlterColumn(DbAlterColumnAction action);

    void GenerateRenameColumn(DbRenameColumnAction action);

    void GenerateDropColumn(DbDropColumnAction action);

    void GenerateMoveTable(DbMoveTableAction action);

    void GenerateAddConstraint(DbAddConstraintAction action);

    void GenerateAddKey(DbAddKeyAction action);

    void Visit(DbCreateIndexAction action);

    void Visit(DbRenameIndexAction action);

    void Visit(DbScriptAction action);
  }

  internal abstract class ActionBase
  {
    private ActionKind kind;

    protected ActionBase(ActionKind kind)
    {
      // The kind is fixed here; Kind has no setter.
      this.kind = kind;
    }

    public ActionKind Kind
    {
      get { return kind; }
    }

    public string TableName { get; set; }

    public abstract void AcceptVisitor(IActionVisitor visitor);
  }

  /// <summary>
  /// Adds the name of the object acted on, beside TableName, read and written through methods
  /// rather than a property.
  /// </summary>
  internal abstract class ObjectAction : ActionBase
  {
    private string objectName;

    protected ObjectAction(ActionKind kind)
      : base(kind)
    {
    }

    public string GetObjectName()
    {
      return objectName;
    }

    public void SetObjectName(string value)
    {
      objectName = value;
    }
  }

  internal abstract class ListAction : ActionBase
  {
    protected ListAction(ActionKind kind)
      : base(kind)
    {
    }
  }

  internal abstract class ScriptAction : ActionBase
  {
    protected ScriptAction(ActionKind kind)
      : base(kind)
    {
    }
  }

  internal abstract class OptionsActionBase : ActionBase
  {
    protected OptionsActionBase(ActionKind kind)
      : base(kind)
    {
    }
  }
}
