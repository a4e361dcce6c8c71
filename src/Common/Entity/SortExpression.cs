/*
 * Represents sorting an input, reached through a column reference, by a list of sort keys, and
 * passes itself to each visitor kind through Accept; the type resolver gives null for a sort.
 */
using System.Collections.Generic;

namespace Devart.Common.Entity
{
    internal class SortExpression : DbExpression
    {
        private ColumnReference input;
        private List<SortKey> _sortKeys;

        public SortExpression(ColumnReference input, List<SortKey> sortKeys)
            : base(DbExpressionKind.Sort)
        {
            Input = input;
            SortKeys = sortKeys;
        }

        public ColumnReference Input
        {
            get { return input; }
            set { input = value; }
        }

        /// <summary>
        /// The list reference is fixed at construction, but the keys inside it can still be changed
        /// through it.
        /// </summary>
        public List<SortKey> SortKeys
        {
            get { return _sortKeys; }
            private set { _sortKeys = value; }
        }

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
