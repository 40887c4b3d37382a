using System;
using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
using System.Runtime.CompilerServices;
using System.IO;
using ExprParser;
using ExprParser_implementation______;

namespace StmParser
{
    /// <summary>
    /// Присвоение выражения переменной
    /// </summary>
    public sealed class ExprStm : StmBase
    {
        /// <summary>
        /// Имя переменной, сохраняющей значение
        /// </summary>
        public string vname = "";
        /// <summary>
        /// Вычисляемое выражение
        /// </summary>
        public OptExprWrapper Expression;


        /// <summary>
        /// Выполняет действия во время выполнения
        /// </summary>
        internal void Calc(ExecutingContext ec)
        {
            // A result that is neither double nor string removes the variable from both
            // dictionaries.
            ec.SetVar(vname, Expression.Calc(ec.NumericVars, ec.StringVars));
        }

        /// <summary>
        /// Создает новый стм из названия переменной и строки с выражением
        /// </summary>
        /// <param name="sb">Блок, к которому будет прикреплен старый стм</param>
        /// <param name="text">Строка для распознавания старого стм, имеет вид [название переменной]=[выражение]</param>
        public ExprStm(StmBlock sb, string text)
        {
            var vals = text.SmartSplit("=", 2);
            vname = vals[0];
            Expression = OptExprWrapper.FromExpr(Expr.FromString(vals[1]), null);
        }

        /// <summary>
        /// Определяет все поля в конструкторе
        /// </summary>
        /// <param name="vname">Имя переменной, в которую сохраняется значение выражения</param>
        /// <param name="e">Выражение</param>
        public ExprStm(string vname, OptExprWrapper e, StmBlock bl, Script scr)
        {
            this.vname = vname;
            this.Expression = e;
            this.Block = bl;
            this.ParentScript = scr;
        }

        protected internal ExprStm() { }

        /// <summary>
        /// Облегчает процесс оптимизации. Вместо создания нового объекта, если данного можно использовать, то возвращает его же.
        /// </summary>
        public StmBase Simplify(OptExprWrapper ne)
        {
            // When the optimised expression equals the current one, the same statement is reused
            // instead of allocating a new one.
            if (this.Expression == ne)
                return this;
            return new ExprStm(vname, ne, Block, ParentScript);
        }

        public override StmBase Optimize(HashSet<string> nvn, HashSet<string> svn)
        {
            // The expression is optimised against the variable types known before this assignment,
            // and only then is vname's type updated. In x=x+1 the right-hand x therefore refers to
            // the earlier value.
            var s = Simplify(Expression.Optimize(nvn, svn)) as ExprStm;
            var oe = s.Expression.GetMain();
            // An expression that is neither numeric nor string leaves both sets unchanged here,
            // unlike FinalOptimize.
            if (oe is OptNExprBase)
            {
                nvn.Add(vname);
                svn.Remove(vname);
            }
            else if (oe is OptSExprBase)
            {
                nvn.Remove(vname);
                svn.Add(vname);
            }
            return s;
        }

        public override StmBase FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
        {
            var s = Simplify(Expression.FinalOptimize(nvn, svn, ovn)) as ExprStm;
            OptExprBase oe = s.Expression.GetMain();
            if (oe is OptNExprBase)
            {
                nvn.Add(vname);
                svn.Remove(vname);
                ovn.Remove(vname);
            }
            else if (oe is OptSExprBase)
            {
                nvn.Remove(vname);
                svn.Add(vname);
                ovn.Remove(vname);
            }
            else
            {
                // Neither numeric nor string: vname is recorded only in ovn.
                nvn.Remove(vname);
                svn.Remove(vname);
                ovn.Add(vname);
            }
            return s;
        }

        public override OptExprWrapper[] FindVarUsages(string vn)
        {
            // Returns an empty array rather than null when vn is not used.
            return Expression.DoesUseVar(vn) ? new OptExprWrapper[] { Expression } : new OptExprWrapper[0];
        }

        public override void Save(BinaryWriter bw)
        {
            // Tag 0 marks an expression statement. Load reads vname and then the expression, in
            // the same order, after the tag.
            bw.Write((byte)0);
            bw.Write(vname);
            Expression.Save(bw);
        }

        /// <summary>
        /// Данный класс проделывает обратную операцию сохранению, из потока байт
        /// </summary>
        public static new ExprStm Load(BinaryReader br, StmBlock[] sbs)
        {
            ExprStm res = new ExprStm();
            // Block and ParentScript are not restored here.
            res.vname = br.ReadString();
            res.Expression = OptExprWrapper.Load(br);
            return res;
        }

        public override IEnumerable<Action<ExecutingContext>> GetCalc()
        {
            return new Action<ExecutingContext>[] { Calc };
        }

        /// <summary>
        /// Приводит выражение к строковому виду. Т.е. [имя]=[тело выражения]
        /// </summary>
        public override string ToString()
        {
            //Если выражение является константой, то приписываем соответствующий комментарий
            string s = "";
            // Literal expressions are marked with "//Const" in the text form.
            if (Expression.GetMain() is IOptLiteralExpr)
            {
                s = $"{vname}={Expression} //Const";
            }
            else
            {
                s = $"{vname}={Expression}";
            }
            return s;
        }
    }
}
