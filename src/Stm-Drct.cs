using System;
using System.Collections.Generic;
using PABCSystem;
using PABCSystem_implementation______;
using System.Collections;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Базовый класс для директив, стм блоков, выполняемых ода за время компиляции и ведущих лишь к удалению данного блока
    /// </summary>
    public abstract class DrctStmBase : StmBase
    {
        public DrctStmBase()
        {
        }

        /// <summary>
        /// Фабрика по созданию вставок по тексту. Распознует название вставки и пробует создать по тексту вставку и вернуть ее.
        /// </summary>
        public static DrctStmBase FromString(StmBlock sb, string text)
        {
            DrctStmBase res = null;
            // Splitting at the first '=' only keeps any further '=' inside the argument. Directive
            // names are matched case-insensitively.
            string[] p = text.Split(new char[] { '=' }, 2);
            if (p[0].ToLower() == "!fref")
                res = new DrctFRef(p[1].Split(new char[] { ',' }));
            else if (p[0].ToLower() == "!startpos")
            {
                // !startpos is accepted only as the first statement of a labelled block that is
                // not yet marked. It only sets the block and script flags and produces no
                // statement, hence the null result.
                if (sb.Statements.Count == 0 && sb.Label != "" && !sb.StartPos)
                {
                    sb.ParentScript.start_pos_def = true;
                    sb.StartPos = true;
                }
                else
                    throw new InvalidUseStartPosException(sb.ParentScript);
            }
            else
                throw new UndefinedDirectiveNameException(sb, text);
            return res;
        }

        public override IEnumerable<Action<ExecutingContext>> GetCalc()
        {
            // Directives have no runtime effect, so they contribute no actions.
            return new Action<ExecutingContext>[0];
        }

        public override void Save(System.IO.BinaryWriter bw)
        {
            // Tag 2 marks a directive in the statement stream; Load reads the two type bytes that
            // follow it.
            bw.Write((byte)2);
        }

        /// <summary>
        /// Загружает операцию из потока, из седьмого байта и далее
        /// </summary>
        public static new DrctStmBase Load(System.IO.BinaryReader br, StmBlock[] sbs)
        {
            var t1 = br.ReadByte(); //первый байт всегда 1
            var t2 = br.ReadByte(); //Второй - тип операции:
            //  1 - fref
            switch (t1)
            {
                case 1:
                    switch (t2)
                    {
                        case (byte)OpDrctType.FileRef:
                            return DrctFRef.Load(br);
                        default:
                            throw new InvalidDrctTException(t1, t2);
                    }
                default:
                    throw new InvalidDrctTException(t1, t2);
            }
        }
    }
}
