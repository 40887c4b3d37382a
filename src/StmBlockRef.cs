/*
 * Abstract reference to a target block, resolved through GetBlock and saved by each subclass; the
 * base optimisation hooks return the reference unchanged.
 */
namespace StmParser
{
  using ExprParser;
  using StmParser;
  using System;
  using System.Collections.Generic;
  using System.IO;

  public abstract class StmBlockRef
  {
    public void Initialize()
    {
    }

    public StmBlockRef() => Initialize();

    #region Calc
    public abstract StmBlock GetBlock(StmBlock curr);
    public virtual Action<ExecutingContext> GetCalc() => null;
    #endregion

    #region Save/Load
    public abstract void Save(BinaryWriter bw);

    public static StmBlockRef Load(BinaryReader br, StmBlock[] sbs)
    {
      // Type byte 1 reads a static reference whose block index may be -1 for no block, 2 reads a
      // dynamic reference through InputSValue.Load, and any other byte throws.
      byte tp = br.ReadByte();
      switch (tp)
      {
        case 1:
          {
            var res = new StaticStmBlockRef();
            var sb_id = br.ReadInt32();
            if (sb_id != -1)
            {
              // Other negative or too-large indices throw instead of indexing sbs.
              if (sb_id < 0 || sb_id >= sbs.Length)
                throw new InvalidStmBlIdException(sb_id, sbs.Length);
              res.Block = sbs[sb_id];
            }
            return res;
          }
        case 2:
          return new DynamicStmBlockRef(InputSValue.Load(br));

        default:
          throw new InvalidBlRefTException(tp);
      }
    }
    #endregion

    #region Optimize
    public virtual StmBlockRef Optimize(StmBlock bl, HashSet<string> nvn, HashSet<string> svn)
    {
      return this;
    }

    public virtual StmBlockRef FinalOptimize(StmBlock bl, HashSet<string> nvn, HashSet<string> svn,
      HashSet<string> ovn)
    {
      return this;
    }
    #endregion

    #region Vars
    public virtual OptExprWrapper FindVarUsages(string vn) => null;
    #endregion
  }
}
