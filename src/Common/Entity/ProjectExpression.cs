/*
 * Represents a projection of an input through a projection expression, with a Distinct flag that
 * is false until set.
 */
namespace Devart.Common.Entity
{
  internal class ProjectExpression : DbExpression
  {
    private ColumnReference input;
    private DbExpression projection;
    private bool _distinct;

    public ProjectExpression(ColumnReference input, DbExpression projection)
      : base(DbExpressionKind.Project)
    {
      Input = input;
      Projection = projection;
    }

    public ColumnReference Input
    {
      get { return input; }
      set { input = value; }
    }

    /// <summary>
    /// The type resolver types a projection by this expression, not by its input.
    /// </summary>
    public DbExpression Projection
    {
      get { return projection; }
      set { projection = value; }
    }

    public bool Distinct
    {
      get { return _distinct; }
      set { _distinct = value; }
    }

    public override void Accept(DbExpressionVisitor visitor)
    {
      visitor.Visit(this);
    }

    public override R Accept<R>(TypedDbExpressionVisitor<R> visitor)
    {
      return visitor.Visit(this);
    }

    /// <summary>
    /// The rewriter path calls VisitProject, while the other two visitor kinds receive the node
    /// through their Visit overloads.
    /// </summary>
    public override DbExpression Accept(DbExpressionRewriter visitor)
    {
      return visitor.VisitProject(this);
    }
  }
}
