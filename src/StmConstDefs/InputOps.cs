namespace StmParser
{
	/// <summary>
	/// Проверка кодов клавиш (1..254) и кнопок мыши (виртуальные коды 1, 2, 4, 5, 6), флаги mouse_event и изменение эмулируемых состояний
	/// </summary>
	public static class MouseKeys
	{
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void mouse_event(uint dwFlags, uint dx, uint dy, uint dwData, System.UIntPtr dwExtraInfo);
		public static byte CheckKey(Script scr, double k) { var keyCode = StmBase.NumToInt(null, k); if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(scr, keyCode); return (byte)keyCode; }
		public static byte Check(Script scr, double b) { var ib = StmBase.NumToInt(null, b); if (ib != 1 && ib != 2 && ib != 4 && ib != 5 && ib != 6) throw new InvalidMouseKeyCodeException(scr, ib); return (byte)ib; }
		public static void Send(byte b, bool down) { uint f = b == 1 ? 0x02u : b == 2 ? 0x08u : b == 4 ? 0x20u : 0x80u; mouse_event(down ? f : f * 2, 0, 0, b == 5 ? 1u : b == 6 ? 2u : 0u, System.UIntPtr.Zero); }
		public static void Down(byte[] ks, byte k) { ks[k] = (byte)(0x80 | (1 & ~ks[k])); }
		public static void Up(byte[] ks, byte k) { ks[k] = (byte)~(0x80 | ~ks[k]); }
		public static void Press(byte[] ks, byte k) { ks[k] = (byte)(1 & ~ks[k]); }
	}
	public sealed class OperKey: OperStmBase
	{
		public InputNValue KeyValue, Down;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, uint dwExtraInfo);
		internal void Calc(ExecutingContext ec) { keybd_event(MouseKeys.CheckKey(ParentScript, KeyValue.res), 0x00, Down.res != 0 ? 0u : 2u, 0); }
		internal void CalcSuppr(ExecutingContext ec) { var k = MouseKeys.CheckKey(ParentScript, KeyValue.res); if (Down.res != 0) MouseKeys.Down(ec.Script.SupprIO.KeyStates, k); else MouseKeys.Up(ec.Script.SupprIO.KeyStates, k); }
		public OperKey(StmBlock sb, string[] par) { if (par.Length < 3) throw new InsufficientOperParamCount(sb.ParentScript, 3, par); KeyValue = new DInputNValue(par[1]); Down = new DInputNValue(par[2]); }
		public OperKey(InputNValue kk, InputNValue d, StmBlock bl) { this.KeyValue = kk; this.Down = d; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperKey() { }
		public StmBase Simplify(InputNValue nkk, InputNValue nd) { if (nkk is SInputNValue && nd is SInputNValue) { var k = MouseKeys.CheckKey(ParentScript, nkk.res); return nd.res != 0 ? (StmBase)new OperConstKeyDown(k, Block) : new OperConstKeyUp(k, Block); } else if (KeyValue == nkk && Down == nd) return this; else return new OperKey(nkk, nd, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn), Down.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn), Down.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn), Down.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)1); bw.Write((byte)1); KeyValue.Save(bw); Down.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperKey(); op.KeyValue = InputNValue.Load(br); op.Down = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), Down.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"Key {KeyValue} {Down}"; return res; }
	}
	public sealed class OperMouse: OperStmBase
	{
		public InputNValue KeyValue, Down;
		internal void Calc(ExecutingContext ec) { MouseKeys.Send(MouseKeys.Check(ParentScript, KeyValue.res), Down.res != 0); }
		internal void CalcSuppr(ExecutingContext ec) { var b = MouseKeys.Check(ParentScript, KeyValue.res); if (Down.res != 0) MouseKeys.Down(ec.Script.SupprIO.KeyStates, b); else MouseKeys.Up(ec.Script.SupprIO.KeyStates, b); }
		public OperMouse(StmBlock sb, string[] par) { if (par.Length < 3) throw new InsufficientOperParamCount(sb.ParentScript, 3, par); KeyValue = new DInputNValue(par[1]); Down = new DInputNValue(par[2]); }
		public OperMouse(InputNValue kk, InputNValue d, StmBlock bl) { this.KeyValue = kk; this.Down = d; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperMouse() { }
		public StmBase Simplify(InputNValue nkk, InputNValue nd) { if (nkk is SInputNValue && nd is SInputNValue) { var b = MouseKeys.Check(ParentScript, nkk.res); return nd.res != 0 ? (StmBase)new OperConstMouseDown(b, Block) : new OperConstMouseUp(b, Block); } else if (KeyValue == nkk && Down == nd) return this; else return new OperMouse(nkk, nd, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn), Down.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn), Down.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn), Down.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)1); KeyValue.Save(bw); Down.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperMouse(); op.KeyValue = InputNValue.Load(br); op.Down = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), Down.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"Mouse {KeyValue} {Down}"; return res; }
	}
	public sealed class OperConstMouseDown: OperStmBase
	{
		public byte KeyCode;
		internal void Calc(ExecutingContext ec) { MouseKeys.Send(KeyCode, true); }
		internal void CalcSuppr(ExecutingContext ec) { MouseKeys.Down(ec.Script.SupprIO.KeyStates, KeyCode); }
		public OperConstMouseDown(byte kk, StmBlock bl) { this.KeyCode = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstMouseDown() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)0x82); bw.Write(KeyCode); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstMouseDown(); op.KeyCode = br.ReadByte(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MouseDown {KeyCode} //Const"; return res; }
	}
	public sealed class OperConstMouseUp: OperStmBase
	{
		public byte KeyCode;
		internal void Calc(ExecutingContext ec) { MouseKeys.Send(KeyCode, false); }
		internal void CalcSuppr(ExecutingContext ec) { MouseKeys.Up(ec.Script.SupprIO.KeyStates, KeyCode); }
		public OperConstMouseUp(byte kk, StmBlock bl) { this.KeyCode = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstMouseUp() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)0x83); bw.Write(KeyCode); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstMouseUp(); op.KeyCode = br.ReadByte(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MouseUp {KeyCode} //Const"; return res; }
	}
	public sealed class OperConstMousePress: OperStmBase
	{
		public byte KeyCode;
		internal void Calc(ExecutingContext ec) { MouseKeys.Send(KeyCode, true); MouseKeys.Send(KeyCode, false); }
		internal void CalcSuppr(ExecutingContext ec) { MouseKeys.Press(ec.Script.SupprIO.KeyStates, KeyCode); }
		public OperConstMousePress(byte kk, StmBlock bl) { this.KeyCode = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstMousePress() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)0x84); bw.Write(KeyCode); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstMousePress(); op.KeyCode = br.ReadByte(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MousePress {KeyCode} //Const"; return res; }
	}
	public sealed class OperMouseDown: OperStmBase
	{
		public InputNValue KeyValue;
		internal void Calc(ExecutingContext ec) { MouseKeys.Send(MouseKeys.Check(ParentScript, KeyValue.res), true); }
		internal void CalcSuppr(ExecutingContext ec) { MouseKeys.Down(ec.Script.SupprIO.KeyStates, MouseKeys.Check(ParentScript, KeyValue.res)); }
		public OperMouseDown(StmBlock sb, string[] par) { if (par.Length < 2) throw new InsufficientOperParamCount(sb.ParentScript, 2, par); KeyValue = new DInputNValue(par[1]); }
		public OperMouseDown(InputNValue kk, StmBlock bl) { this.KeyValue = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperMouseDown() { }
		public StmBase Simplify(InputNValue nkk) { if (nkk is SInputNValue) return new OperConstMouseDown(MouseKeys.Check(ParentScript, nkk.res), Block); else if (KeyValue == nkk) return this; else return new OperMouseDown(nkk, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)2); KeyValue.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperMouseDown(); op.KeyValue = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MouseDown {KeyValue}"; return res; }
	}
	public sealed class OperMouseUp: OperStmBase
	{
		public InputNValue KeyValue;
		internal void Calc(ExecutingContext ec) { MouseKeys.Send(MouseKeys.Check(ParentScript, KeyValue.res), false); }
		internal void CalcSuppr(ExecutingContext ec) { MouseKeys.Up(ec.Script.SupprIO.KeyStates, MouseKeys.Check(ParentScript, KeyValue.res)); }
		public OperMouseUp(StmBlock sb, string[] par) { if (par.Length < 2) throw new InsufficientOperParamCount(sb.ParentScript, 2, par); KeyValue = new DInputNValue(par[1]); }
		public OperMouseUp(InputNValue kk, StmBlock bl) { this.KeyValue = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperMouseUp() { }
		public StmBase Simplify(InputNValue nkk) { if (nkk is SInputNValue) return new OperConstMouseUp(MouseKeys.Check(ParentScript, nkk.res), Block); else if (KeyValue == nkk) return this; else return new OperMouseUp(nkk, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)3); KeyValue.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperMouseUp(); op.KeyValue = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MouseUp {KeyValue}"; return res; }
	}
	public sealed class OperMousePress: OperStmBase
	{
		public InputNValue KeyValue;
		internal void Calc(ExecutingContext ec) { var b = MouseKeys.Check(ParentScript, KeyValue.res); MouseKeys.Send(b, true); MouseKeys.Send(b, false); }
		internal void CalcSuppr(ExecutingContext ec) { MouseKeys.Press(ec.Script.SupprIO.KeyStates, MouseKeys.Check(ParentScript, KeyValue.res)); }
		public OperMousePress(StmBlock sb, string[] par) { if (par.Length < 2) throw new InsufficientOperParamCount(sb.ParentScript, 2, par); KeyValue = new DInputNValue(par[1]); }
		public OperMousePress(InputNValue kk, StmBlock bl) { this.KeyValue = kk; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperMousePress() { }
		public StmBase Simplify(InputNValue nkk) { if (nkk is SInputNValue) return new OperConstMousePress(MouseKeys.Check(ParentScript, nkk.res), Block); else if (KeyValue == nkk) return this; else return new OperMousePress(nkk, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyValue.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyValue.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyValue.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)2); bw.Write((byte)4); KeyValue.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperMousePress(); op.KeyValue = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyValue.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MousePress {KeyValue}"; return res; }
	}
	public sealed class OperConstMousePos: OperStmBase
	{
		public int X, Y;
		[System.Runtime.InteropServices.DllImport("User32.dll")]
		public static extern bool SetCursorPos(int X, int Y);
		internal void Calc(ExecutingContext ec) { SetCursorPos(X, Y); }
		internal void CalcSuppr(ExecutingContext ec) { ec.Script.SupprIO.MouseX = X; ec.Script.SupprIO.MouseY = Y; }
		public OperConstMousePos(int x, int y, StmBlock bl) { this.X = x; this.Y = y; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstMousePos() { }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)3); bw.Write((byte)0x81); bw.Write(X); bw.Write(Y); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstMousePos(); op.X = br.ReadInt32(); op.Y = br.ReadInt32(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MousePos {X} {Y} //Const"; return res; }
	}
	public sealed class OperMousePos: OperStmBase
	{
		public InputNValue X, Y;
		internal void Calc(ExecutingContext ec) { OperConstMousePos.SetCursorPos(StmBase.NumToInt(null, X.res), StmBase.NumToInt(null, Y.res)); }
		internal void CalcSuppr(ExecutingContext ec) { ec.Script.SupprIO.MouseX = StmBase.NumToInt(null, X.res); ec.Script.SupprIO.MouseY = StmBase.NumToInt(null, Y.res); }
		public OperMousePos(StmBlock sb, string[] par) { if (par.Length < 3) throw new InsufficientOperParamCount(sb.ParentScript, 3, par); X = new DInputNValue(par[1]); Y = new DInputNValue(par[2]); }
		public OperMousePos(InputNValue x, InputNValue y, StmBlock bl) { this.X = x; this.Y = y; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperMousePos() { }
		public StmBase Simplify(InputNValue nx, InputNValue ny) { if (nx is SInputNValue && ny is SInputNValue) return new OperConstMousePos(StmBase.NumToInt(null, nx.res), StmBase.NumToInt(null, ny.res), Block); else if (X == nx && Y == ny) return this; else return new OperMousePos(nx, ny, Block); }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(X.Optimize(nvn, svn), Y.Optimize(nvn, svn)); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(X.FinalOptimize(nvn, svn, ovn), Y.FinalOptimize(nvn, svn, ovn)); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { X.FindVarUsages(vn), Y.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)3); bw.Write((byte)1); X.Save(bw); Y.Save(bw); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperMousePos(); op.X = InputNValue.Load(br); op.Y = InputNValue.Load(br); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { X.GetCalc(), Y.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"MousePos {X} {Y}"; return res; }
	}
	public sealed class OperConstGetKey: OperStmBase
	{
		public byte KeyCode;
		public string vname = "";
		internal void Calc(ExecutingContext ec) { ec.SetVar(vname, (OperGetKeyTrigger.GetKeyState(KeyCode) & 0x80) != 0 ? 1.0 : 0.0); }
		internal void CalcSuppr(ExecutingContext ec) { ec.SetVar(vname, (ec.Script.SupprIO.KeyStates[KeyCode] & 0x80) != 0 ? 1.0 : 0.0); }
		public OperConstGetKey(byte kk, string vname, StmBlock bl) { this.KeyCode = kk; this.vname = vname; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstGetKey() { }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { nvn.Add(vname); svn.Remove(vname); return this; }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { ovn.Remove(vname); return Optimize(nvn, svn); }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)3); bw.Write((byte)0x82); bw.Write(KeyCode); bw.Write(vname); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstGetKey(); op.KeyCode = br.ReadByte(); op.vname = br.ReadString(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"GetKey {KeyCode} {vname} //Const"; return res; }
	}
	public sealed class OperConstGetKeyTrigger: OperStmBase
	{
		public byte KeyCode;
		public string vname = "";
		internal void Calc(ExecutingContext ec) { ec.SetVar(vname, (OperGetKeyTrigger.GetKeyState(KeyCode) & 1) == 1 ? 1.0 : 0.0); }
		internal void CalcSuppr(ExecutingContext ec) { ec.SetVar(vname, (ec.Script.SupprIO.KeyStates[KeyCode] & 1) == 1 ? 1.0 : 0.0); }
		public OperConstGetKeyTrigger(byte kk, string vname, StmBlock bl) { this.KeyCode = kk; this.vname = vname; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperConstGetKeyTrigger() { }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { nvn.Add(vname); svn.Remove(vname); return this; }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { ovn.Remove(vname); return Optimize(nvn, svn); }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)3); bw.Write((byte)0x83); bw.Write(KeyCode); bw.Write(vname); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperConstGetKeyTrigger(); op.KeyCode = br.ReadByte(); op.vname = br.ReadString(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"GetKeyTrigger {KeyCode} {vname} //Const"; return res; }
	}
	public sealed class OperGetKey: OperStmBase
	{
		public InputNValue KeyCode;
		public string vname = "";
		internal void Calc(ExecutingContext ec) { ec.SetVar(vname, (OperGetKeyTrigger.GetKeyState(MouseKeys.CheckKey(ParentScript, KeyCode.res)) & 0x80) != 0 ? 1.0 : 0.0); }
		internal void CalcSuppr(ExecutingContext ec) { ec.SetVar(vname, (ec.Script.SupprIO.KeyStates[MouseKeys.CheckKey(ParentScript, KeyCode.res)] & 0x80) != 0 ? 1.0 : 0.0); }
		public OperGetKey(StmBlock sb, string[] par) { if (par.Length < 3) throw new InsufficientOperParamCount(sb.ParentScript, 3, par); KeyCode = new DInputNValue(par[1]); vname = par[2]; }
		public OperGetKey(InputNValue kk, string vname, StmBlock bl) { this.KeyCode = kk; this.vname = vname; this.Block = bl; this.ParentScript = bl.ParentScript; }
		protected internal OperGetKey() { }
		public StmBase Simplify(InputNValue nkk, System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { StmBase res; if (nkk is SInputNValue) res = new OperConstGetKey(MouseKeys.CheckKey(ParentScript, nkk.res), vname, Block); else if (KeyCode == nkk) res = this; else res = new OperGetKey(nkk, vname, Block); nvn.Add(vname); svn.Remove(vname); if (ovn != null) ovn.Remove(vname); return res; }
		public override StmBase Optimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn) { return this.Simplify(KeyCode.Optimize(nvn, svn), nvn, svn, null); }
		public override StmBase FinalOptimize(System.Collections.Generic.HashSet<string> nvn, System.Collections.Generic.HashSet<string> svn, System.Collections.Generic.HashSet<string> ovn) { return this.Simplify(KeyCode.FinalOptimize(nvn, svn, ovn), nvn, svn, ovn); }
		public override ExprParser.OptExprWrapper[] FindVarUsages(string vn) { return new[] { KeyCode.FindVarUsages(vn) }; }
		public override void Save(System.IO.BinaryWriter bw) { base.Save(bw); bw.Write((byte)3); bw.Write((byte)2); KeyCode.Save(bw); bw.Write(vname); }
		public static OperStmBase Load(System.IO.BinaryReader br) { var op = new OperGetKey(); op.KeyCode = InputNValue.Load(br); op.vname = br.ReadString(); return op; }
		public override System.Collections.Generic.IEnumerable<System.Action<ExecutingContext>> GetCalc() { return new System.Action<ExecutingContext>[] { KeyCode.GetCalc(), ParentScript.SupprIO != null ? CalcSuppr : (System.Action<ExecutingContext>)Calc }; }
		public override string ToString() { var res = ""; res = $"GetKey {KeyCode} {vname}"; return res; }
	}
	public sealed partial class OperGetMousePos
	{
		internal unsafe void Calc(ExecutingContext ec) { MiscData.Point p; GetCursorPos(&p); ec.SetVar(XVarName, (double)p.X); ec.SetVar(YVarName, (double)p.Y); }
	}
}
