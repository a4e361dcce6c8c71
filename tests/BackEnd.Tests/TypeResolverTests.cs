/*
 * Checks how DbExpressionTypeResolver.GetExpressionType types expression nodes. A CASE whose THEN
 * is null takes the type of its ELSE, and a scan takes the type kind of its single typed column. A
 * lambda node throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Devart.Common.Entity;
using Xunit;

namespace BackEnd.Tests
{
  public class TypeResolverTests
  {
    [Fact]
    public void CaseWithNullThenTakesElseTypeAndScanTakesItsColumnType()
    {
      ConstantLiteral otherwise = new ConstantLiteral(1.5, PrimitiveTypeKind.Double);
      CaseExpression caseExpression = new CaseExpression(
        new List<DbExpression> { new ConstantLiteral(true, PrimitiveTypeKind.Boolean) },
        new List<DbExpression> { new ConstantExpression(DbExpressionKind.Null) },
        otherwise);
      Assert.Equal(PrimitiveTypeKind.Double, DbExpressionTypeResolver.GetExpressionType(caseExpression).GetTypeKind());

      ScanExpression scan = new ScanExpression("Items");
      scan.AddColumn("Id").PrimitiveTypeKind = PrimitiveTypeKind.Int64;
      Assert.Equal(PrimitiveTypeKind.Int64, DbExpressionTypeResolver.GetExpressionType(scan).GetTypeKind());
      // Once a second column with no type kind set is added, the resolver returns null for the
      // scan.
      scan.AddColumn("Name");
      Assert.Null(DbExpressionTypeResolver.GetExpressionType(scan));
    }

    [Fact]
    public void UnsupportedNodeThrows()
    {
      LambdaExpression lambda = new LambdaExpression(new LambdaParameter(), new List<DbExpression>());
      Assert.Throws<NotSupportedException>(() => DbExpressionTypeResolver.GetExpressionType(lambda));
    }
  }
}
