/*
 * Wraps an expression-to-expression function in ExprTransform and applies it through
 * TransformRunner, whose two methods behave identically: each calls Transformer.Transform on a
 * node and sets need_copy when the returned reference differs from the input. Nothing here clears
 * need_copy, and Transformer must be assigned first because the parameterless constructor leaves
 * it null.
 */
using System;
namespace ExprParser
{
	#region ExprTransform class
	public class ExprTransform
	{
		public Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ Transform;
		
		#region Constructors
		
		public ExprTransform(Func<IOptExpr/*!*/, IOptExpr/*!*/>/*!*/ _f)
		{
			Transform = _f;
		}
		
		protected internal ExprTransform() : base() { }
		
		#endregion Constructors
		
	}
	
	
	#endregion ExprTransform class
	
	#region TransformRunner class
	public class TransformRunner
	{
		public ExprTransform/*!*/ Transformer;
		public bool need_copy;
		
		#region Constructors
		
		public TransformRunner() : base() { }
		
		#endregion Constructors
		
		public OptExprBase/*!*/ TransformPositive(OptExprBase/*!*/ a)
		{
			var
			  expr = Transformer.Transform(a) as OptExprBase;
			if (a != expr)
			need_copy = true;
			return expr;
		}
		public OptExprBase/*!*/ TransformNegative(OptExprBase/*!*/ a)
		{
			var
			  expr = Transformer.Transform(a) as OptExprBase;
			if (a != expr)
			need_copy = true;
			return expr;
		}
	}
	
	
	#endregion TransformRunner class
	
}
