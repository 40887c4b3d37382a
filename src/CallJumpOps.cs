/*
 * Defines the script operators that move control between statement blocks: an unconditional jump,
 * a conditional jump that compares two expressions, and calls that save a return block before
 * moving. Each operator names its target through a block reference. GetCalc puts the reference's
 * own step ahead of the operator's Calc, and Calc sets ec.next. Optimize and FinalOptimize pass
 * references and expressions through their optimizers, then through Simplify, which swaps in a
 * cheaper form when a target turns static or a condition turns constant. Save writes OpType.call
 * and a subtype byte, and the static Load methods read back the rest.
 */
using System;
using System.Collections.Generic;

namespace StmParser
{
public sealed class OperJump:OperStmBase, IJumpCallOper, IContextJumpOper, IFileRefStm
{
/// <summary>
/// Built from par[1] as a DynamicStmBlockRef over a DInputSValue, so the target is resolved through
/// GetBlock when the operator runs.
/// </summary>
public StmBlockRef CalledBlock;


public void InitJump()
{
	
}


#region Calc
internal void Calc(ExecutingContext ec)
{
// GetBlock resolves relative to the current block ec.curr. Only ec.next is set and nothing is
// pushed, so unlike OperCall there is no way back to the caller.
ec.next = CalledBlock.GetBlock(ec.curr);
}
#endregion //End Calc

public IEnumerable<StmBlockRef> GetRefs()
{
return new StmBlockRef[]{CalledBlock};
}

public OperJump(StmBlock sb, String[] par)
{
InitJump();
// par[1] is the target argument, so at least two tokens are needed, e.g. Jump label.
if (par.Length < 2) throw new InsufficientOperParamCount(sb.ParentScript, 2, par);

CalledBlock = new DynamicStmBlockRef(new DInputSValue(par[1]));
}

public OperJump(StmBlockRef CalledBlock, StmBlock bl)
{
InitJump();
this.CalledBlock = CalledBlock;
this.Block = bl;
ParentScript = bl.ParentScript;
}

public StmBase Simplify(StmBlockRef nCalledBlock)
{
	StmBase res = null;
// A static target needs no run-time step. The owning block's next link is pointed straight at it,
// and null is returned in place of an operator.
if (nCalledBlock is StaticStmBlockRef ssbr)
{
	Block.next = ssbr.Block;
} else
{
// This is a reference comparison. If optimizing returned the same reference object, this operator
// is reused; otherwise a new one wraps the new reference.
if (CalledBlock == nCalledBlock) res = this;
else
res = new OperJump(nCalledBlock, Block);
}//end else
return res;
}

public override StmBase Optimize(HashSet<String> nvn, HashSet<String> svn)
{
return Simplify(CalledBlock.Optimize(Block, nvn, svn));
}

public override StmBase FinalOptimize(HashSet<String> nvn, HashSet<String> svn, HashSet<String> ovn)
{
return Simplify(CalledBlock.FinalOptimize(Block, nvn, svn, ovn));
}

public override ExprParser.OptExprWrapper[] FindVarUsages(String vn)
{
return new ExprParser.OptExprWrapper[] { CalledBlock.FindVarUsages(vn) };
}

public override void Save(System.IO.BinaryWriter bw)
{
base.Save(bw);
bw.Write((Byte)OpType.call);
// The subtype byte tells the call-family operators apart: Jump 1, JumpIf 2, Call 3, ConstCall 131.
// The base fields are written first.
bw.Write((Byte)1);
CalledBlock.Save(bw);
}

public static OperStmBase Load(System.IO.BinaryReader br, StmBlock[] sbs)
{
// Only CalledBlock is read here; Block and ParentScript are not set by this method.
var op = new OperJump();
op.CalledBlock = StmBlockRef.Load(br, sbs);
return op;
}

public override IEnumerable<Action<ExecutingContext>> GetCalc()
{
// The reference's step comes before Calc in the sequence, so it runs ahead of the GetBlock lookup
// on each execution.
return new Action<ExecutingContext>[]
	{
		CalledBlock.GetCalc(),
		new Action<ExecutingContext>(Calc)
	};
}

public override String ToString()
{
String s = "";
s = string.Format("Jump {0}",CalledBlock.ToString());
return s;
}
protected internal OperJump() 
{
InitJump();
}
}

/// <summary>
/// Holds the numeric and string name sets so that OptimizeStmt can be passed to OperJumpIf.Simplify
/// as a Func, re-optimizing a statement against the same sets.
/// </summary>
public class OptimizeContext
{
public HashSet<String> NumericVarNames;
public HashSet<String> StringVarNames;


public void InitOptimizeContext()
{
	
}

public OptimizeContext(HashSet<String> _nvn, HashSet<String> _svn)
{
InitOptimizeContext();
NumericVarNames = _nvn; StringVarNames = _svn;
}

public StmBase OptimizeStmt(StmBase a)
{
return a.Optimize(NumericVarNames, StringVarNames);
}

protected internal OptimizeContext() 
{
InitOptimizeContext();
}
}

/// <summary>
/// Same role as OptimizeContext, for FinalOptimize, with the object name set added.
/// </summary>
public class FinalOptimizeContext
{
public HashSet<String> NumericVarNames;
public HashSet<String> StringVarNames;
public HashSet<String> ObjectVarNames;


public void InitFinalOptimizeContext()
{
	
}

public FinalOptimizeContext(HashSet<String> _nvn, HashSet<String> _svn, HashSet<String> _ovn)
{
InitFinalOptimizeContext();
NumericVarNames = _nvn; StringVarNames = _svn; ObjectVarNames = _ovn;
}

public StmBase FinalOptimizeStmt(StmBase a)
{
return a.FinalOptimize(NumericVarNames, StringVarNames, ObjectVarNames);
}

protected internal FinalOptimizeContext() 
{
InitFinalOptimizeContext();
}
}

public sealed class OperJumpIf:OperStmBase, IJumpCallOper, IContextJumpOper, IFileRefStm
{
public ExprParser.OptExprWrapper LeftExpr,RightExpr;
public comprT compr;
public StmBlockRef CalledBlock1;
public StmBlockRef CalledBlock2;


public void InitJumpIf()
{
	
}


#region Calc
internal void Calc(ExecutingContext ec)
{
// Both sides are evaluated on every run against the numeric and string variables, and comp_obj
// compares the resulting objects.
var v1=LeftExpr.Calc(ec.NumericVars, ec.StringVars);
var v2=RightExpr.Calc(ec.NumericVars, ec.StringVars);

// A true comparison selects CalledBlock1 and a false one selects CalledBlock2; either is resolved
// relative to ec.curr.
ec.next = comp_obj(v1, v2)?CalledBlock1.GetBlock(ec.curr):CalledBlock2.GetBlock(ec.curr);
}
#endregion //End Calc

public IEnumerable<StmBlockRef> GetRefs()
{
return new StmBlockRef[]{CalledBlock1,CalledBlock2};
}

public OperJumpIf(StmBlock sb, String[] par)
{
InitJumpIf();
// The tokens are par[1] left expression, par[2] comparison, par[3] right expression, par[4] target
// if true, par[5] target if false.
if (par.Length < 6) throw new InsufficientOperParamCount(sb.ParentScript, 6, par);

// The comparison must be exactly one character, one of =, < or >. A longer string such as <= is
// rejected, and so is an empty one.
if (par[2].Length != 1)
		throw new InvalidCompNameException(sb.ParentScript, par[2]);
	switch (par[2][0])
	{
	case '=' :
		compr = comprT.equ;
		break;
	case '<' :
		compr = comprT.less;
		break;
	case '>' :
		compr = comprT.more;
		break;
	default:
		throw new InvalidCompNameException(sb.ParentScript, par[2]);
	}
LeftExpr = ExprParser.OptExprWrapper.FromExpr(ExprParser.Expr.FromString(par[1]), null);
RightExpr = ExprParser.OptExprWrapper.FromExpr(ExprParser.Expr.FromString(par[3]), null); 
CalledBlock1 =new DynamicStmBlockRef(new DInputSValue(par[4]));
CalledBlock2 = new DynamicStmBlockRef(new DInputSValue(par[5]));
}

internal bool comp_obj(Object o1, Object o2)
{
	bool res = false;
// The numeric path is taken only when both values are doubles. A double against a string goes to
// the string path below.
if (o1 is double && o2 is double)
switch(compr)
{
case comprT.equ :
		// NaN counts as equal to NaN here, unlike ==, so NaN = NaN picks CalledBlock1. NaN < x and
		// NaN > x are both false.
		res = ((double) o1 == (double) o2 || Double.IsNaN((double) o1) && Double.IsNaN((double)o2));
		break;
	case comprT.less :
		res = ((double) o1 < (double) o2);
		break;
	case comprT.more :
		res = ((double) o1 > (double) o2);
		break;
}
else
switch(compr)
	{
	case comprT.equ :
		// Both values are converted with ObjToStr. Ordering uses String.CompareTo, which is
		// culture-sensitive and not numeric, so "10" < "9" is true.
		res = ObjToStr(o1) == ObjToStr(o2);
		break;
	case comprT.less :
		res = (ObjToStr(o1).CompareTo(ObjToStr(o2)) < 0);
		break;
	case comprT.more :
		res = (ObjToStr(o1).CompareTo(ObjToStr(o2)) > 0);
		break;
	}
return res;
}

public OperJumpIf(ExprParser.OptExprWrapper e1, ExprParser.OptExprWrapper e2, comprT compr, StmBlockRef CalledBlock1, StmBlockRef CalledBlock2, StmBlock bl)
{
InitJumpIf();
this.LeftExpr = e1;
this.RightExpr = e2;
this.compr = compr;
this.CalledBlock1 = CalledBlock1;
this.CalledBlock2 = CalledBlock2;
this.Block = bl;
ParentScript = bl.ParentScript;
}

public StmBase Simplify(ExprParser.OptExprWrapper ne1, ExprParser.OptExprWrapper ne2, StmBlockRef nCalledBlock1, StmBlockRef nCalledBlock2, Func<StmBase, StmBase> optf)
{


// When both optimized sides are literals, the branch is decided now. For example, 2 < 3 yields an
// OperJump to nCalledBlock1, and optf optimizes that again, so a static target can collapse into a
// direct block link.
if (ne1.GetMain() is ExprParser.IOptLiteralExpr && ne2.GetMain() is ExprParser.IOptLiteralExpr)

	return optf(new OperJump(comp_obj(ne1.GetMain().GetRes(), ne2.GetMain().GetRes())?nCalledBlock1:nCalledBlock2, Block));
else if (LeftExpr == ne1 && RightExpr == ne2 && CalledBlock1 == nCalledBlock1 && CalledBlock2 == nCalledBlock2) return this;
else return new OperJumpIf(ne1, ne2, compr, nCalledBlock1, nCalledBlock2, Block);
}

public override StmBase Optimize(HashSet<String> nvn, HashSet<String> svn)
{
// The context only wraps the sets so that its OptimizeStmt method can be passed to Simplify.
var context = new OptimizeContext(nvn, svn);
// Arguments are evaluated left to right, so the left expression, the right expression and then
// both targets are optimized, in that order, against the same shared sets.
return Simplify(LeftExpr.Optimize(context.NumericVarNames, context.StringVarNames), RightExpr.Optimize(context.NumericVarNames, context.StringVarNames), CalledBlock1.Optimize(Block, context.NumericVarNames, context.StringVarNames), CalledBlock2.Optimize(Block, context.NumericVarNames, context.StringVarNames), context.OptimizeStmt);
}

public override StmBase FinalOptimize(HashSet<String> nvn, HashSet<String> svn, HashSet<String> ovn)
{
var context = new FinalOptimizeContext(nvn, svn, ovn);
return Simplify(LeftExpr.FinalOptimize(context.NumericVarNames, context.StringVarNames, context.ObjectVarNames), RightExpr.FinalOptimize(context.NumericVarNames, context.StringVarNames, context.ObjectVarNames), CalledBlock1.FinalOptimize(Block, context.NumericVarNames, context.StringVarNames, context.ObjectVarNames), CalledBlock2.FinalOptimize(Block, context.NumericVarNames, context.StringVarNames, context.ObjectVarNames), context.FinalOptimizeStmt);
}

public override ExprParser.OptExprWrapper[] FindVarUsages(String vn)
{
// The four positions are fixed: left, right, true target, false target. A null marks an expression
// that does not use vn.
return new ExprParser.OptExprWrapper[] { LeftExpr.DoesUseVar(vn) ? LeftExpr : null, RightExpr.DoesUseVar(vn) ? RightExpr : null, CalledBlock1.FindVarUsages(vn), CalledBlock2.FindVarUsages(vn) };
}

public override void Save(System.IO.BinaryWriter bw)
{
base.Save(bw);
bw.Write((Byte)OpType.call);
bw.Write((Byte)2);
LeftExpr.Save(bw);
// The comparison byte sits between the two expressions, and Load reads them in the same order.
bw.Write((byte)compr);
RightExpr.Save(bw);
CalledBlock1.Save(bw);
CalledBlock2.Save(bw);
}

public static OperStmBase Load(System.IO.BinaryReader br, StmBlock[] sbs)
{
var op = new OperJumpIf();
op.LeftExpr = ExprParser.OptExprWrapper.Load(br);
var cr = br.ReadByte();
switch (cr)
	{
	case (byte)comprT.equ:
		op.compr = comprT.equ;
		break;
	case (byte)comprT.less:
		op.compr = comprT.less;
		break;
	case (byte)comprT.more:
		op.compr = comprT.more;
		break;
	default:
		// Any byte other than the three comparison values stops loading with an exception.
		throw new InvalidComprTException(cr);
	}
op.RightExpr = ExprParser.OptExprWrapper.Load(br);
op.CalledBlock1 = StmBlockRef.Load(br,sbs);
op.CalledBlock2 = StmBlockRef.Load(br,sbs);
return op;
}

public override IEnumerable<Action<ExecutingContext>> GetCalc()
{
// Both targets' steps run on every execution, even though Calc then uses only one of them.
return new Action<ExecutingContext>[]
	{
		CalledBlock1.GetCalc(),
		CalledBlock2.GetCalc(),
		new Action<ExecutingContext>(Calc)
	};
}

public override String ToString()
{
String s = "";
s = string.Format("JumpIf {0} {1} {2} {3} {4}",LeftExpr,Enum.GetName(compr.GetType(), compr),RightExpr,CalledBlock1,CalledBlock2);
return s;
}
protected internal OperJumpIf() 
{
InitJumpIf();
}
}

public sealed class OperConstCall:OperStmBase, ICallOper, IJumpCallOper, IContextJumpOper, IFileRefStm
{
/// <summary>
/// A fixed block, with no reference to resolve, so GetCalc contains only Calc.
/// </summary>
public StmBlock CalledBlock;


public void InitConstCall()
{
	
}


#region Calc
internal void Calc(ExecutingContext ec)
{
// The block after the calling block goes onto the context stack before control moves to
// CalledBlock.
ec.Push(Block.next);
ec.next = CalledBlock;
}
#endregion //End Calc

public IEnumerable<StmBlockRef> GetRefs()
{
StmBlockRef[] blk_refs=new StmBlockRef[1];
// A new StaticStmBlockRef wraps the fixed block on each call, so callers get a fresh reference
// object.
blk_refs[0] = new StaticStmBlockRef(CalledBlock);
return blk_refs;
}

public OperConstCall(StmBlock CalledBlock, StmBlock bl)
{
InitConstCall();
this.CalledBlock = CalledBlock;
this.Block = bl;
ParentScript = bl.ParentScript;
}

#region Saving,Loading
public override void Save(System.IO.BinaryWriter bw)
{
base.Save(bw);
bw.Write((Byte)OpType.call);
bw.Write((Byte)131);
// Only the block id is written, not a full reference; Load maps it back through sbs.
CalledBlock.SaveId(bw);
}

public static OperStmBase Load(System.IO.BinaryReader br, StmBlock[] sbs)
{
var op = new OperConstCall();
var id = br.ReadInt32();
// An id of -1 leaves CalledBlock null. Any other id must index sbs, or InvalidStmBlIdException is
// thrown.
if (id != -1)
if (id >= 0 && id<sbs.Length)
op.CalledBlock = sbs[id];
else throw new InvalidStmBlIdException(id, sbs.Length);
return op;
}

public override IEnumerable<Action<ExecutingContext>> GetCalc()
{
return new Action<ExecutingContext>[]
	{
		new Action<ExecutingContext>(Calc)
	};
}
#endregion

public override String ToString()
{
String s = "";
s = string.Format("Call {0} //Const",new StaticStmBlockRef(CalledBlock).ToString());
return s;
}
protected internal OperConstCall() 
{
InitConstCall();
}
}

public sealed class OperCall:OperStmBase, ICallOper, IJumpCallOper, IContextJumpOper, IFileRefStm
{
public StmBlockRef CalledBlock;


public void InitCall()
{
	
}


#region Calc
internal void Calc(ExecutingContext ec)
{
ec.Push(Block.next);
ec.next = CalledBlock.GetBlock(ec.curr);
}
#endregion //End Calc

public IEnumerable<StmBlockRef> GetRefs()
{
return new StmBlockRef[]{CalledBlock};
}

public OperCall(StmBlock sb, String[] par)
{
InitCall();
if (par.Length < 2) throw new InsufficientOperParamCount(sb.ParentScript, 2, par);

CalledBlock = new DynamicStmBlockRef(new DInputSValue(par[1]));
}

public OperCall(StmBlockRef CalledBlock, StmBlock bl)
{
InitCall();
this.CalledBlock = CalledBlock;
this.Block = bl;
ParentScript = bl.ParentScript;
}

public StmBase Simplify(StmBlockRef nCalledBlock)
{
	StmBase res;
// A static target still needs the push, so unlike OperJump the call is kept, as an OperConstCall
// on the resolved block.
if (nCalledBlock is StaticStmBlockRef ssbr)
{
	res = new OperConstCall(ssbr.Block, Block);
} else
{
if (CalledBlock == nCalledBlock) res = this;
else
res = new OperCall(nCalledBlock, Block);
}//end else
return res;
}

public override StmBase Optimize(HashSet<String> nvn, HashSet<String> svn)
{
return Simplify(CalledBlock.Optimize(Block, nvn, svn));
}

public override StmBase FinalOptimize(HashSet<String> nvn, HashSet<String> svn, HashSet<String> ovn)
{
return Simplify(CalledBlock.FinalOptimize(Block, nvn, svn, ovn));
}

public override ExprParser.OptExprWrapper[] FindVarUsages(String vn)
{
return new ExprParser.OptExprWrapper[] { CalledBlock.FindVarUsages(vn) };
}

public override void Save(System.IO.BinaryWriter bw)
{
base.Save(bw);
bw.Write((Byte)OpType.call);
bw.Write((Byte)3);
CalledBlock.Save(bw);
}

public static OperStmBase Load(System.IO.BinaryReader br, StmBlock[] sbs)
{
var op = new OperCall();
op.CalledBlock = StmBlockRef.Load(br, sbs);
return op;
}

public override IEnumerable<Action<ExecutingContext>> GetCalc()
{
return new Action<ExecutingContext>[]
	{
		CalledBlock.GetCalc(),
		new Action<ExecutingContext>(Calc)
	};
}

public override String ToString()
{
String s = "";
s = string.Format("Call {0}",CalledBlock);
return s;
}
protected internal OperCall() 
{
InitCall();
}
}

/// <summary>
/// Same shape as OptimizeContext, with the method named OptimizeCallStmt.
/// </summary>
public class CallOptimizeContext
{
public HashSet<String> NumericVarNames;
public HashSet<String> StringVarNames;


public void InitCallOptimizeContext()
{
	
}

public CallOptimizeContext(HashSet<String> _nvn, HashSet<String> _svn)
{
InitCallOptimizeContext();
NumericVarNames = _nvn; StringVarNames = _svn;
}

public StmBase OptimizeCallStmt(StmBase a)
{
return a.Optimize(NumericVarNames, StringVarNames);
}

protected internal CallOptimizeContext() 
{
InitCallOptimizeContext();
}
}

/// <summary>
/// Same shape as FinalOptimizeContext, with the method named FinalOptimizeCallStmt.
/// </summary>
public class CallFinalOptimizeContext
{
public HashSet<String> NumericVarNames;
public HashSet<String> StringVarNames;
public HashSet<String> ObjectVarNames;


public void InitCallFinalOptimizeContext()
{
	
}

public CallFinalOptimizeContext(HashSet<String> _nvn, HashSet<String> _svn, HashSet<String> _ovn)
{
InitCallFinalOptimizeContext();
NumericVarNames = _nvn; StringVarNames = _svn; ObjectVarNames = _ovn;
}

public StmBase FinalOptimizeCallStmt(StmBase a)
{
return a.FinalOptimize(NumericVarNames, StringVarNames, ObjectVarNames);
}

protected internal CallFinalOptimizeContext() 
{
InitCallFinalOptimizeContext();
}
}
}
