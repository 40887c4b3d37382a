namespace StmParser
{
	public sealed class SInputSValue: InputSValue
	{
		public SInputSValue(string res) { this.res = res; }
		protected internal SInputSValue() { }
		public override void Save(System.IO.BinaryWriter bw) { bw.Write((byte)1); bw.Write(res); }
		public override string ToString() { var res = ""; res = $"\"{this.res}\""; return res; }
	}
	public sealed class DInputSValue: InputSValue
	{
		public ExprParser.OptSExprWrapper Expression;
		public void Calc(ExecutingContext ec) { res = Expression.CalcS(ec.NumericVars, ec.StringVars); }
		public DInputSValue(string s) { Expression = ExprParser.OptExprWrapper.FromExpr(ExprParser.Expr.FromString(s), ExprParser.OptExprBase.AsStrExpr) as ExprParser.OptSExprWrapper; }
		public DInputSValue(ExprParser.OptSExprWrapper oe) { this.Expression = oe; }
		protected internal DInputSValue() { }
		public InputSValue Simplify(ExprParser.OptSExprWrapper noe) { if (noe.Main is ExprParser.OptSLiteralExpr lit) return new SInputSValue(lit.res); else if (Expression == noe) return this; else return new DInputSValue(noe); }
		public override InputSValue Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify((ExprParser.OptSExprWrapper)Expression.Optimize(nvn, svn)); }
		public override InputSValue FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify((ExprParser.OptSExprWrapper)Expression.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper FindVarUsages(string vn) { return !Expression.DoesUseVar(vn) ? null : Expression; }
		public override void Save(System.IO.BinaryWriter bw) { bw.Write((byte)2); Expression.Save(bw); }
		public override System.Action<ExecutingContext> GetCalc() { return Calc; }
		public override string ToString() { var res = ""; res = Expression.ToString(); return res; }
	}
	public abstract class InputNValue
	{
		public double res;
		public abstract void Save(System.IO.BinaryWriter bw);
		public virtual System.Action<ExecutingContext> GetCalc() { return null; }
		public virtual InputNValue Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this; }
		public virtual InputNValue FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this; }
		public virtual ExprParser.OptExprWrapper FindVarUsages(string vn) { return null; }
		public static InputNValue Load(System.IO.BinaryReader br)
		{
			var t = br.ReadByte(); switch (t)
			{ case 1: return new SInputNValue(br.ReadDouble()); case 2: return new DInputNValue(ExprParser.OptExprWrapper.Load(br) as ExprParser.OptNExprWrapper); default: throw new InvalidInpTException(t); }
		}
		public InputNValue() { }
	}
	public sealed class SInputNValue: InputNValue
	{
		public SInputNValue(double res) { this.res = res; }
		protected internal SInputNValue() { }
		public override void Save(System.IO.BinaryWriter bw) { bw.Write((byte)1); bw.Write(res); }
		public override string ToString() { var res = ""; res = this.res.ToString(StmBase.NumFormat); return res; }
	}
	public sealed class DInputNValue: InputNValue
	{
		public ExprParser.OptNExprWrapper Expression;
		public void Calc(ExecutingContext ec) { res = Expression.CalcN(ec.NumericVars, ec.StringVars); }
		public DInputNValue(string s) { Expression = ExprParser.OptExprWrapper.FromExpr(ExprParser.Expr.FromString(s), a => ExprParser.OptExprBase.AsDefinitelyNumExpr(a, null)) as ExprParser.OptNExprWrapper; }
		public DInputNValue(ExprParser.OptNExprWrapper oe) { this.Expression = oe; }
		protected internal DInputNValue() { }
		public InputNValue Simplify(ExprParser.OptNExprWrapper noe) { if (noe.Main is ExprParser.OptNLiteralExpr lit) return new SInputNValue(lit.res); else if (Expression == noe) return this; else return new DInputNValue(noe); }
		public override InputNValue Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify((ExprParser.OptNExprWrapper)Expression.Optimize(nvn, svn)); }
		public override InputNValue FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify((ExprParser.OptNExprWrapper)Expression.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper FindVarUsages(string vn) { return !Expression.DoesUseVar(vn) ? null : Expression; }
		public override void Save(System.IO.BinaryWriter bw) { bw.Write((byte)2); Expression.Save(bw); }
		public override System.Action<ExecutingContext> GetCalc() { return Calc; }
		public override string ToString() { var res = ""; res = Expression.ToString(); return res; }
	}
	public sealed class StaticStmBlockRef: StmBlockRef
	{
		public StmBlock Block;
		public override StmBlock GetBlock(StmBlock curr) { return Block; }
		public StaticStmBlockRef(StmBlock bl) { this.Block = bl; }
		protected internal StaticStmBlockRef() { }
		public override void Save(System.IO.BinaryWriter bw) { bw.Write((byte)1); if (Block == null) bw.Write(-1); else Block.SaveId(bw); }
		public override string ToString() { var res = ""; res = $"\"{Script.GetRelativePath(Block.ParentScript.main_path, Block.fname + Block.Label)}\""; return res; }
	}
	public sealed class DynamicStmBlockRef: StmBlockRef
	{
		public InputSValue Source;
		public override System.Action<ExecutingContext> GetCalc() { return Source.GetCalc(); }
		public override StmBlock GetBlock(StmBlock curr) { StmBlock res = null; var ns = Source.res; if (ns != "") { if (ns.StartsWith("#")) ns = curr.fname + ns; else ns = Script.CombinePaths(System.IO.Path.GetDirectoryName(curr.fname), ns); if (!ns.Contains("#")) ns += "#"; if (!curr.ParentScript.Blocks.ContainsKey(ns)) { curr.ParentScript.ReadFile(null, ns); if (!curr.ParentScript.Blocks.ContainsKey(ns)) throw new LabelNotFoundException(null, ns); } res = curr.ParentScript.Blocks[ns]; } return res; }
		public DynamicStmBlockRef(InputSValue s) { this.Source = s; }
		protected internal DynamicStmBlockRef() { }
		public StmBlockRef Simplify(StmBlock bl, InputSValue ns) { if (ns is SInputSValue) { Source = ns; return new StaticStmBlockRef(GetBlock(bl)); } else if (Source == ns) return this; else return new DynamicStmBlockRef(ns); }
		public override StmBlockRef Optimize(StmBlock bl, System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(bl, Source.Optimize(nvn, svn)); }
		public override StmBlockRef FinalOptimize(StmBlock bl, System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(bl, Source.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper FindVarUsages(string vn) { return Source.FindVarUsages(vn); }
		public StmBlockRef Optimize(StmBlock bl) { return Optimize(bl, new System.Collections.Generic.HashSet<string>(), new System.Collections.Generic.HashSet<string>()); }
		public override void Save(System.IO.BinaryWriter bw) { bw.Write((byte)2); Source.Save(bw); }
		public override string ToString() { var res = ""; res = Source.ToString(); return res; }
	}
	public sealed class OperConstKeyDown: OperStmBase
	{
		public byte KeyCode;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { keybd_event(KeyCode, 0x00, 0, 0); }
		internal void CalcSuppr(ExecutingContext ec) { ec.Script.SupprIO.KeyStates[KeyCode] = (byte)(0x80 | (1 & ~ec.Script.SupprIO.KeyStates[KeyCode])); }
		public OperConstKeyDown(byte kk, StmBlock bl) { this.KeyCode = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstKeyDown() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)OperNum.ConstKeyDown); bw.Write(KeyCode); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstKeyDown(); op.KeyCode = br.ReadByte(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"KeyDown {KeyCode} //Const"; return res; }
	}
	public sealed class OperConstKeyUp: OperStmBase
	{
		public byte KeyCode;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { keybd_event(KeyCode, 0x00, 2, 0); }
		internal void CalcSuppr(ExecutingContext ec) { ec.Script.SupprIO.KeyStates[KeyCode] = (byte)~(0x80 | ~ec.Script.SupprIO.KeyStates[KeyCode]); }
		public OperConstKeyUp(byte kk, StmBlock bl) { this.KeyCode = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstKeyUp() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)OperNum.ConstKeyUp); bw.Write(KeyCode); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstKeyUp(); op.KeyCode = br.ReadByte(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"KeyUp {KeyCode} //Const"; return res; }
	}
	public sealed class OperConstKeyPress: OperStmBase
	{
		public byte KeyCode;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { keybd_event(KeyCode, 0x00, 0, 0); keybd_event(KeyCode, 0x00, 2, 0); }
		internal void CalcSuppr(ExecutingContext ec) { ec.Script.SupprIO.KeyStates[KeyCode] = (byte)(1 & ~ec.Script.SupprIO.KeyStates[KeyCode]); }
		public OperConstKeyPress(byte kk, StmBlock bl) { this.KeyCode = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstKeyPress() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)OperNum.ConstKeyPress); bw.Write(KeyCode); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstKeyPress(); op.KeyCode = br.ReadByte(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"KeyPress {KeyCode} //Const"; return res; }
	}
	public sealed class OperKeyDown: OperStmBase
	{
		public InputNValue KeyValue;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { var keyCode = StmBase.NumToInt(null, KeyValue.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); keybd_event((byte)keyCode, 0x00, 0, 0); }
		internal void CalcSuppr(ExecutingContext ec) { var keyCode = StmBase.NumToInt(null, KeyValue.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); ec.Script.SupprIO.KeyStates[keyCode] = (byte)(0x80 | (1 & ~ec.Script.SupprIO.KeyStates[keyCode])); }
		public OperKeyDown(StmBlock sb, string[] par) { if (par.Length < 2) throw new InsufficientOperParamCount(ParentScript, 2, par); KeyValue = new DInputNValue(par[1]); }
		public OperKeyDown(InputNValue kk, StmBlock bl) { this.KeyValue = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperKeyDown() { }
		public StmBase Simplify(InputNValue nkk) { if (nkk is SInputNValue) { var keyCode = StmBase.NumToInt(null, nkk.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); return new OperConstKeyDown((byte)keyCode, Block); } else if (KeyValue == nkk) return this; else return new OperKeyDown(nkk, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)OperNum.KeyDown); KeyValue.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperKeyDown(); op.KeyValue = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"KeyDown {KeyValue}"; return res; }
	}
	public sealed class OperKeyUp: OperStmBase
	{
		public InputNValue KeyValue;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { var keyCode = StmBase.NumToInt(null, KeyValue.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); keybd_event((byte)keyCode, 0x00, 2, 0); }
		internal void CalcSuppr(ExecutingContext ec) { var keyCode = StmBase.NumToInt(null, KeyValue.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); ec.Script.SupprIO.KeyStates[keyCode] = (byte)~(0x80 | ~ec.Script.SupprIO.KeyStates[keyCode]); }
		public OperKeyUp(StmBlock sb, string[] par) { if (par.Length < 2) throw new InsufficientOperParamCount(ParentScript, 2, par); KeyValue = new DInputNValue(par[1]); }
		public OperKeyUp(InputNValue kk, StmBlock bl) { this.KeyValue = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperKeyUp() { }
		public StmBase Simplify(InputNValue nkk) { if (nkk is SInputNValue) { var keyCode = StmBase.NumToInt(null, nkk.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); return new OperConstKeyUp((byte)keyCode, Block); } else if (KeyValue == nkk) return this; else return new OperKeyUp(nkk, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)OperNum.KeyUp); KeyValue.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperKeyUp(); op.KeyValue = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"KeyUp {KeyValue}"; return res; }
	}
	public sealed class OperKeyPress: OperStmBase
	{
		public InputNValue KeyValue;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { var keyCode = StmBase.NumToInt(null, KeyValue.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); keybd_event((byte)keyCode, 0x00, 0, 0); keybd_event((byte)keyCode, 0x00, 2, 0); }
		internal void CalcSuppr(ExecutingContext ec) { var keyCode = StmBase.NumToInt(null, KeyValue.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); ec.Script.SupprIO.KeyStates[keyCode] = (byte)(1 & ~ec.Script.SupprIO.KeyStates[keyCode]); }
		public OperKeyPress(StmBlock sb, string[] par) { if (par.Length < 2) throw new InsufficientOperParamCount(ParentScript, 2, par); KeyValue = new DInputNValue(par[1]); }
		public OperKeyPress(InputNValue kk, StmBlock bl) { this.KeyValue = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperKeyPress() { }
		public StmBase Simplify(InputNValue nkk) { if (nkk is SInputNValue) { var keyCode = StmBase.NumToInt(null, nkk.res); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode); return new OperConstKeyPress((byte)keyCode, Block); } else if (KeyValue == nkk) return this; else return new OperKeyPress(nkk, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)OperNum.KeyPress); KeyValue.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperKeyPress(); op.KeyValue = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"KeyPress {KeyValue}"; return res; }
	}
}
