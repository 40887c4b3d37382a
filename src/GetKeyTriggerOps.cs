/*
 * Script operators that read Windows input into numeric script variables: the toggle bit of a
 * virtual key, and the cursor position. When the script has SupprIO, GetCalc picks CalcSuppr,
 * which reads recorded state there in place of live User32 calls. Optimization marks each target
 * variable as numeric, and a constant key code is checked then and turned into a fixed-key
 * operator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace StmParser
{
public sealed class OperGetKeyTrigger : OperStmBase
{
public InputNValue KeyCode;
public string vname;

[DllImport("User32.dll")]
public static extern Byte GetKeyState(Byte nVirtKey);

public void InitKeyTrigger()
{
    // vname is never left null, since BinaryWriter.Write throws on a null string in Save.
    if (vname == null) vname = "";
}

#region Calc
internal void Calc(ExecutingContext ec)
{
// KeyCode.res holds the value from KeyCode's own step, which GetCalc places before Calc.
int keyCode = NumToInt(null, KeyCode.res);
// Only virtual-key codes 1 to 254 are accepted; 0 or 255 throws.
if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode);
bool toggled = (GetKeyState((Byte)keyCode) & 1) == 1;
ec.SetVar(vname, toggled ? 1.0 : 0.0);
}
#endregion

#region CalcSuppr
internal void CalcSuppr(ExecutingContext ec)
{
int keyCode = NumToInt(null, KeyCode.res);
if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode);
// Same test, but against SupprIO's recorded KeyStates indexed by key code, so no User32 call is
// made.
bool toggled = (ec.Script.SupprIO.KeyStates[keyCode] & 1) == 1;
ec.SetVar(vname, toggled ? 1.0 : 0.0);
}
#endregion

public OperGetKeyTrigger(StmBlock sb, string[] par)
{
InitKeyTrigger();
if (par.Length < 3) throw new InsufficientOperParamCount(ParentScript, 3, par);

KeyCode = new DInputNValue(par[1]);
// par[1] is the key code input and par[2] the name of the variable that receives the result.
vname = par[2];
}

public OperGetKeyTrigger(InputNValue kk, StmBlock bl)
{
InitKeyTrigger();
this.KeyCode = kk;
this.Block = bl;
ParentScript = bl.ParentScript;
}

public StmBase Simplify(InputNValue nkk, HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
{
StmBase res;
// A static key code is range-checked while optimizing, so a bad constant fails before the script
// runs. A valid one becomes an OperConstGetKeyTrigger holding the byte.
if (nkk is SInputNValue)
{
int keyCode = NumToInt(null,nkk.res);
if (keyCode < 1 || keyCode > 254) throw new InvalidKeyCodeException(ParentScript, keyCode);
res = new OperConstGetKeyTrigger((Byte)keyCode, vname, Block);
}
else
if (KeyCode == nkk)
res = this;
else
res = new OperGetKeyTrigger(nkk, Block);

// On every branch the target will hold a number. It is added to the numeric names and dropped from
// the string names, and from the object names in final optimization.
nvn.Add(vname); svn.Remove(vname);
if (ovn != null) ovn.Remove(vname);

return res;
}

public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
{
return Simplify(KeyCode.Optimize(nvn, svn), nvn, svn, null);
}

public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
{
return Simplify(KeyCode.FinalOptimize(nvn, svn, ovn), nvn, svn, ovn);
}

public override ExprParser.OptExprWrapper[] FindVarUsages(string vn)
{
return new ExprParser.OptExprWrapper[] { KeyCode.FindVarUsages(vn) };
}

public override void Save(System.IO.BinaryWriter bw)
{
base.Save(bw);
// These two bytes identify this operator to the loader; the key code and variable name follow.
bw.Write((Byte)3);
bw.Write((Byte)3);
KeyCode.Save(bw);
bw.Write(vname);
}

public static OperStmBase Load(System.IO.BinaryReader br)
{
var op = new OperGetKeyTrigger();
op.KeyCode = InputNValue.Load(br);
op.vname = br.ReadString();
return op;
}

public override IEnumerable<Action<ExecutingContext>> GetCalc()
{
return new Action<ExecutingContext>[]
	{
		KeyCode.GetCalc(),
		ParentScript.SupprIO != null? CalcSuppr : new Action<ExecutingContext>(Calc)
	};
}

public override string ToString()
{
string s = "";
s = string.Format("GetKeyTrigger {0} {1}",KeyCode,vname);
return s;
}

protected internal OperGetKeyTrigger() 
{
InitKeyTrigger();
}
}

public sealed partial class OperGetMousePos : OperStmBase
{
public string XVarName,YVarName;

[DllImport("User32.dll")]
public unsafe static extern void GetCursorPos(MiscData.Point* p);

public void InitMousePos()
{
    if (XVarName == null)	XVarName = "";
    if (YVarName == null)	YVarName = "";
}

#region CalcSuppr
internal void CalcSuppr(ExecutingContext ec)
{
// Coordinates come from SupprIO's recorded mouse state, not from GetCursorPos.
ec.SetVar(XVarName, ec.Script.SupprIO.MouseX);
ec.SetVar(YVarName, ec.Script.SupprIO.MouseY);
}
#endregion

public OperGetMousePos(StmBlock sb, string[] par)
{
InitMousePos();
if (par.Length < 3) throw new InsufficientOperParamCount(ParentScript, 3, par);

XVarName = par[1];
YVarName = par[2];
}

public StmBase Simplify(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
{
StmBase res = this;
// Both targets become numeric and leave the string and object sets; the operator itself is
// returned unchanged.
nvn.Add(XVarName); svn.Remove(XVarName);

if (ovn != null) ovn.Remove(XVarName);

nvn.Add(YVarName);	svn.Remove(YVarName);

if (ovn != null)	ovn.Remove(YVarName);


return res;
}

public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
{
return Simplify(nvn, svn, null);
}

public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
{
return Simplify(nvn, svn, ovn);
}

public override void Save(System.IO.BinaryWriter bw)
{
base.Save(bw);
bw.Write((Byte)3);
bw.Write((Byte)4);
bw.Write(XVarName);
bw.Write(YVarName);
}

public static OperStmBase Load(System.IO.BinaryReader br)
{
var op = new OperGetMousePos();
op.XVarName = br.ReadString();
op.YVarName = br.ReadString();
return op;
}

public override IEnumerable<Action<ExecutingContext>> GetCalc()
{
// Without SupprIO, the live Calc is used.
return new Action<ExecutingContext>[]
	{
		ParentScript.SupprIO != null? CalcSuppr : new Action<ExecutingContext>(Calc)
	};
}

public override string ToString()
{
string s = "";
s = string.Format("GetMousePos {0} {1} //Const",XVarName,YVarName);
return s;
}

protected internal OperGetMousePos() 
{
InitMousePos();
}
}
}
