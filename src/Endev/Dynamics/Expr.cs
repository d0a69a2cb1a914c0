using System;
using System.Linq.Expressions;

namespace Endev.Dynamics
{
	public static class Expr
	{
		/// <summary>The name of the member a lambda such as x => x.Name reads, past any conversion.</summary>
		public static string Name(LambdaExpression expression)
		{
			var body = expression.Body;
			while (body is UnaryExpression && (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked))
				body = ((UnaryExpression)body).Operand;
			var member = body as MemberExpression;
			if (member == null)
				throw new ArgumentException("The expression does not name a member.", "expression");
			return member.Member.Name;
		}
	}
}
