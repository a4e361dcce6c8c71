/*
 * Defines the migration actions, and a factory that makes tables and drop actions. Each action
 * holds its data and, in AcceptVisitor, passes itself to its own method on an IActionVisitor. A
 * generator walks a list of actions and calls AcceptVisitor on each, so a new action kind needs
 * both a class here and a visitor method. Table actions dispatch to named Generate methods, while
 * the index and script actions dispatch through overloads of Visit.
 */
using System.Collections.Generic;
using Devart.Data.SQLite.Entity;

namespace Devart.Common.Entity
{
  internal class ForeignKeyDefinition
  {
    public List<string> Columns { get; set; }

    public string ReferencedTableName { get; set; }

    public List<string> ReferencedColumns { get; set; }

    /// <summary>
    /// A bool rather than an action name, so only two on-delete choices can be held.
    /// </summary>
    public bool OnDeleteAction { get; set; }
  }

  internal class DbCreateTableAction : ActionBase
  {
    public DbCreateTableAction(TableDefinition table)
      : base(ActionKind.CreateTable)
    {
      Table = table;
      // The name is copied from the table once, so a later SetTableName on the definition does not
      // change the action's TableName.
      TableName = table.TableName();
      // Starts empty; callers add keys here, and the create-table generator writes each one
      // inline.
      ForeignKeys = new List<ForeignKeyDefinition>();
    }

    public TableDefinition Table { get; private set; }

    public List<ForeignKeyDefinition> ForeignKeys { get; private set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateCreateTable(this);
    }
  }

  internal class DbAddColumnAction : ActionBase
  {
    public DbAddColumnAction()
      : base(ActionKind.AddColumn)
    {
    }

    /// <summary>
    /// The constructor leaves this null; it must be set before visiting, because the generator
    /// writes its definition.
    /// </summary>
    public ColumnDefinition Column { get; set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateAddColumn(this);
    }
  }

  internal class DbAlterColumnAction : ActionBase
  {
    public DbAlterColumnAction()
      : base(ActionKind.AlterColumn)
    {
    }

    public ColumnDefinition Column { get; set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateAlterColumn(this);
    }
  }

  internal class DbRenameColumnAction : ActionBase
  {
    public DbRenameColumnAction()
      : base(ActionKind.RenameColumn)
    {
    }

    public string Name { get; set; }

    public string NewName { get; set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateRenameColumn(this);
    }
  }

  internal class DbDropColumnAction : ActionBase
  {
    public DbDropColumnAction()
      : base(ActionKind.DropColumn)
    {
    }

    public string ColumnName { get; set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateDropColumn(this);
    }
  }

  internal class DbMoveTableAction : ActionBase
  {
    public DbMoveTableAction()
      : base(ActionKind.MoveTable)
    {
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateMoveTable(this);
    }
  }

  /// <summary>
  /// A foreign key added to a table that exists already.
  /// </summary>
  internal class DbAddConstraintAction : ActionBase
  {
    public DbAddConstraintAction()
      : base(ActionKind.AddConstraint)
    {
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateAddConstraint(this);
    }
  }

  internal class DbAddKeyAction : ActionBase
  {
    public DbAddKeyAction()
      : base(ActionKind.AddKey)
    {
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.GenerateAddKey(this);
    }
  }

  internal class DbCreateIndexAction : ObjectAction
  {
    public DbCreateIndexAction()
      : base(ActionKind.CreateIndex)
    {
    }

    public List<string> Columns { get; set; }

    public bool IsUnique { get; set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      // Overload resolution picks Visit(DbCreateIndexAction) from the static type of this, so a
      // subclass needs its own override to reach another overload.
      visitor.Visit(this);
    }
  }

  internal class DbRenameIndexAction : ObjectAction
  {
    public DbRenameIndexAction()
      : base(ActionKind.RenameIndex)
    {
    }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }
  }

  /// <summary>
  /// SQL that runs as it is: a migration's own SQL or a migration history statement.
  /// </summary>
  internal class DbScriptAction : ActionBase
  {
    public DbScriptAction(string sql)
      : base(ActionKind.Script)
    {
      Sql = sql;
    }

    /// <summary>
    /// The private setter fixes the SQL at construction.
    /// </summary>
    public string Sql { get; private set; }

    public override void AcceptVisitor(IActionVisitor visitor)
    {
      visitor.Visit(this);
    }
  }

  /// <summary>
  /// Makes the actions and the tables that they carry; the tables and columns are SQLite's, which
  /// hold the table type and the collation.
  /// </summary>
  internal class DbActionFactory
  {
    public static readonly DbActionFactory Instance = new DbActionFactory();

    public TableDefinition CreateTableDefinition(string name)
    {
      // The factory makes every table as an SQLiteVirtualTable, whatever its name.
      TableDefinition table = new SQLiteVirtualTable();
      table.SetTableName(name);
      return table;
    }

    public DbTableAction CreateDropTableAction()
    {
      // Each drop action comes from its type's own Create method; the factory only forwards the
      // call.
      return DbTableAction.Create();
    }

    public DbDropIndexAction CreateDropIndexAction()
    {
      return DbDropIndexAction.Create();
    }

    public DbDropKeyConstraintAction CreateDropKeyAction()
    {
      return DbDropKeyConstraintAction.Create();
    }

    public DbDropConstraintAction CreateDropConstraintAction()
    {
      return DbDropConstraintAction.Create();
    }
  }
}
