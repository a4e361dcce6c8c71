/*
 * Represents a grouping over an input source, with the grouping keys, the aggregate projections
 * and an optional HAVING condition, and hands itself to each visitor kind through Accept.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
    internal class GroupByExpression : DbExpression
    {
        private InputSource source;
        private List<ColumnReference> groupKeys;
        private List<ProjectionItem> aggregates;
        private DbExpression having;

        #region Constructor

        /// <summary>
        /// HAVING is not a constructor argument, so it stays null until the Having setter is
        /// called.
        /// </summary>
        public GroupByExpression(InputSource source, List<ColumnReference> groupKeys, List<ProjectionItem> aggregates)
            : base(DbExpressionKind.GroupBy)
        {
            Source = source;
            GroupKeys = groupKeys;
            Aggregates = aggregates;
        }

        #endregion

        #region Public properties

        public InputSource Source
        {
            get { return source; }
            set { source = value; }
        }

        /// <summary>
        /// The key and aggregate lists can only be replaced in the constructor, but their contents
        /// stay mutable through the returned list references.
        /// </summary>
        public List<ColumnReference> GroupKeys
        {
            get { return groupKeys; }
            private set { groupKeys = value; }
        }

        /// <summary>
        /// The type resolver reads this list and types the grouping only when it holds one
        /// aggregate with one argument.
        /// </summary>
        public List<ProjectionItem> Aggregates
        {
            get { return aggregates; }
            private set { aggregates = value; }
        }

        public DbExpression Having
        {
            get { return having; }
            set { having = value; }
        }

        #endregion

        #region Base methods overrides

        public override void Accept(DbExpressionVisitor visitor)
        {
            visitor.Visit(this);
        }

        public override R Accept<R>(TypedDbExpressionVisitor<R> visitor)
        {
            return visitor.Visit(this);
        }

        public override DbExpression Accept(DbExpressionRewriter visitor)
        {
            return visitor.Visit(this);
        }

        #endregion
    }
}
