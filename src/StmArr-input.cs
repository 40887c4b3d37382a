using System;
using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
using System.IO;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Процедуры-операторы для перемещения и нажатия на мышь и клавиатуру.
    /// </summary>
    public abstract class InputSValue
    {
        public string res = "";

        public virtual Action<ExecutingContext> GetCalc()
        {
            // null means this value adds no runtime action.
            return null;
        }

        /// <summary>
        /// Производит создания оптимизированного варианта для блоков, произведя поиск по всем блокам не Const переменных и замену в оставшихся константных блоках
        /// </summary>
        public virtual InputSValue Optimize(HashSet<string> nvn, HashSet<string> svn)
        {
            return this;
        }

        /// <summary>
        /// Производит создания оптимизированного варианта для блоков, произведя поиск по всем блокам не Const переменных и замену в оставшихся константных блоках. Однако TmpNOnlyConst и TmpSOnlyConst будут также подвергнуты оптимизации, при этом учтены будут только загруженные извне не константные переменные.
        /// </summary>
        public virtual InputSValue FinalOptimize(HashSet<string> nvn, HashSet<string> svn, HashSet<string> ovn)
        {
            return this;
        }

        /// <summary>
        /// Возвращает все выражения, находящихся в процедурах-инициализации, в которых используется переменная
        /// </summary>
        public virtual OptExprWrapper FindVarUsages(string vn)
        {
            // null means the variable is not used here.
            return null;
        }

        public abstract void Save(BinaryWriter bw);
        public static InputSValue Load(BinaryReader br)
        {
            // Tag 1 is followed by a plain string and tag 2 by a serialised expression. Any other
            // tag throws InvalidInpTException.
            var t = br.ReadByte();
            switch (t)
            {
                case 1://строковый литерал
                    return new SInputSValue(br.ReadString());
                case 2://выражение
                    // The as cast yields null if the loaded wrapper is not an OptSExprWrapper.
                    return new DInputSValue(OptExprWrapper.Load(br) as OptSExprWrapper);
                default:
                    throw new InvalidInpTException(t);
            }
        }
    }
}
