namespace StmParser
{
	public class StatementOptimizer
	{
		public System.Collections.Generic.HashSet<string> NumVarNames, StrVarNames;
		public StatementOptimizer(System.Collections.Generic.HashSet<string> _nvn, System.Collections.Generic.HashSet<string> _svn) { NumVarNames = _nvn; StrVarNames = _svn; }
		protected internal StatementOptimizer() { }
		public StmBase OptimizeStatement(StmBase a) { return a.Optimize(NumVarNames, StrVarNames); }
	}
}
