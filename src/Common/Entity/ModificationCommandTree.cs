/*
 * Builds a provider-side form of an EF insert, update or delete command tree. AdaptModification
 * chooses the subclass from the tree's kind and converts its predicate and returning expression.
 * It then converts the target scan, picks the key columns from that scan and converts each set
 * clause. GetModificationTree returns the result, or null if nothing was adapted yet.
 */
using System.Collections.Generic;
using System.Linq;
using Ef = System.Data.Entity.Core.Common.CommandTrees;
using Edm = System.Data.Entity.Core.Metadata.Edm;

namespace Devart.Common.Entity
{
  /// <summary>
  /// An insert, update or delete of one row: the table, its key columns, the values set, the
  /// predicate and the columns to read back.
  /// </summary>
  internal abstract class ModificationCommandTree : CommandTreeBase
  {
    /// <summary>
    /// Both lists are created once and exposed through getters; the adapter fills them in place.
    /// </summary>
    private List<KeyValuePair<string, DbExpression>> setClauses = new List<KeyValuePair<string, DbExpression>>();
    private List<PropertyExpression> keyColumns = new List<PropertyExpression>();

    public ScanExpression Table { get; set; }

    public List<PropertyExpression> KeyColumns
    {
      get { return keyColumns; }
    }

    public List<KeyValuePair<string, DbExpression>> SetClauses
    {
      get { return setClauses; }
    }

    public DbExpression Predicate { get; set; }

    /// <summary>
    /// Null when the command reads nothing back, which is exactly what HasReturning tests.
    /// </summary>
    public DbExpression ReturningExpression { get; set; }

    public bool HasReturning()
    {
      return ReturningExpression != null;
    }

    public DbExpression Returning()
    {
      return ReturningExpression;
    }
  }

  internal class InsertCommandTree : ModificationCommandTree
  {
  }

  internal class UpdateCommandTree : ModificationCommandTree
  {
  }

  internal class DeleteCommandTree : ModificationCommandTree
  {
  }

  internal partial class AdaptedCommandTree
  {
    private ModificationCommandTree modification;

    public ModificationCommandTree GetModificationTree()
    {
      return modification;
    }

    partial void AdaptModification(Ef.DbCommandTree tree)
    {
      Ef.DbModificationCommandTree source = (Ef.DbModificationCommandTree)tree;
      // Starts empty so a delete, which has no set clauses, adds none in the loop below.
      IList<Ef.DbModificationClause> setClauses = new List<Ef.DbModificationClause>();
      switch (tree.CommandTreeKind)
      {
        case Ef.DbCommandTreeKind.Insert:
          modification = new InsertCommandTree();
          setClauses = ((Ef.DbInsertCommandTree)tree).SetClauses;
          modification.ReturningExpression = ConvertOrNull(((Ef.DbInsertCommandTree)tree).Returning);
          break;
        case Ef.DbCommandTreeKind.Update:
          modification = new UpdateCommandTree();
          setClauses = ((Ef.DbUpdateCommandTree)tree).SetClauses;
          modification.Predicate = Convert(((Ef.DbUpdateCommandTree)tree).Predicate);
          modification.ReturningExpression = ConvertOrNull(((Ef.DbUpdateCommandTree)tree).Returning);
          break;
        // Every kind other than Insert and Update is read as a delete tree.
        default:
          modification = new DeleteCommandTree();
          modification.Predicate = Convert(((Ef.DbDeleteCommandTree)tree).Predicate);
          break;
      }
      Ef.DbScanExpression target = (Ef.DbScanExpression)source.Target.Expression;
      modification.Table = (ScanExpression)Convert(target);
      // Key columns follow the order of the entity type's key members. Each is the first converted
      // column with the same property name, and First throws InvalidOperationException when none
      // matches.
      foreach (Edm.EdmMember key in target.Target.ElementType.KeyMembers)
      {
        modification.KeyColumns.Add(modification.Table.Columns().First(column => column.PropertyName == key.Name));
      }
      foreach (Ef.DbSetClause clause in setClauses)
      {
        // Each clause is stored as the target property's name paired with its converted value.
        modification.SetClauses.Add(new KeyValuePair<string, DbExpression>(((Ef.DbPropertyExpression)clause.Property).Property.Name, Convert(clause.Value)));
      }
    }

    /// <summary>
    /// Leaves an absent Returning as null instead of converting it.
    /// </summary>
    private DbExpression ConvertOrNull(Ef.DbExpression expression)
    {
      return expression == null ? null : Convert(expression);
    }
  }
}
