/*
 * Turns operation statements into objects and reads them back from a binary stream.
 * OperStmBase.FromString picks a concrete operation class from the first token of a parsed line
 * and hands it the owning block and the full token array. Save writes the kind byte 1, which sets
 * operations apart from expression statements (0) and directives (2). Load reads a group byte and
 * a kind byte and calls the matching subclass loader. Kinds with the high bit 0x80 set select the
 * converted, constant variants. An unknown name or byte pair ends in an exception, never a null
 * result.
 */
using System;
using PABCSystem;
using PABCSystem_implementation______;
using System.Runtime.CompilerServices;
using System.IO;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Базовый класс для всех стм блоков-операций
    /// </summary>
    public abstract class OperStmBase : StmBase
    {
        public OperStmBase()
        {
        }

        /// <summary>
        /// По строке возвращаеть соответствующую ей операцию
        /// </summary>
        /// <param name="sb">Блок, к которому привязывается полученных стм блок</param>
        /// <param name="par">Параметры, с которыми была получена строка. Включают</param>
        public static OperStmBase FromString(StmBlock sb, string[] par)
        {
            // Names are matched case-insensitively because each branch lowers par[0]. par must
            // hold at least one element, or indexing it throws IndexOutOfRangeException before any
            // match. Most constructors get sb and the whole array with the name still at par[0].
            // Susp, return and halt are built without sb or par, so any extra tokens after those
            // names are dropped here.
            if (par[0].ToLower() == "key")
                return new OperKey(sb, par);
            else if (par[0].ToLower() == "keyd")
                return new OperKeyDown(sb, par);
            else if (par[0].ToLower() == "keyu")
                return new OperKeyUp(sb, par);
            else if (par[0].ToLower() == "keyp")
                return new OperKeyPress(sb, par);
            else if (par[0].ToLower() == "mouse")
                return new OperMouse(sb, par);
            else if (par[0].ToLower() == "moused")
                return new OperMouseDown(sb, par);
            else if (par[0].ToLower() == "mouseu")
                return new OperMouseUp(sb, par);
            else if (par[0].ToLower() == "mousep")
                return new OperMousePress(sb, par);
            else if (par[0].ToLower() == "mousepos")
                return new OperMousePos(sb, par);
            else if (par[0].ToLower() == "getkey")
                return new OperGetKey(sb, par);
            else if (par[0].ToLower() == "getkeytrigger")
                return new OperGetKeyTrigger(sb, par);
            else if (par[0].ToLower() == "getmousepos")
                return new OperGetMousePos(sb, par);
            else if (par[0].ToLower() == "call")
                return new OperCall(sb, par);
            else if (par[0].ToLower() == "callif")
                return new OperCallIf(sb, par);
            else if (par[0].ToLower() == "jump")
                return new OperJump(sb, par);
            else if (par[0].ToLower() == "jumpif")
                return new OperJumpIf(sb, par);
            else if (par[0].ToLower() == "susp")
                return new OperSusp();
            else if (par[0].ToLower() == "return")
                return new OperReturn();
            else if (par[0].ToLower() == "halt")
                return new OperHalt();
            else if (par[0].ToLower() == "sleep")
                return new OperSleep(sb, par);
            else if (par[0].ToLower() == "random")
                return new OperRandom(sb, par);
            else if (par[0].ToLower() == "output")
                return new OperOutput(sb, par);
            else
            {
                // An unrecognized name is reported with the owning block as sender and the raw
                // first token, in its original case, stored under the "name" key of the extra
                // info.
                throw new UndefinedOperNameException(sb, par[0]);
            }
        }

        public override void Save(BinaryWriter bw)
        {
            // Only the kind byte is written by this method. The group and kind bytes that Load
            // reads next, and any operands, are not emitted here.
            bw.Write((byte)1);

        }

        /// <summary>
        /// Загружает операции из потока, из седьмого байта и далее
        /// </summary>
        public static new OperStmBase Load(BinaryReader br, StmBlock[] sbs)
        {
            // Every non-throwing case of both switches assigns res, so the final return never sees
            // an unassigned value.
            OperStmBase res;
            // Both bytes are read before any check. A rejected pair has therefore already consumed
            // two bytes of the stream when InvalidOperTException is thrown.
            var t1 = br.ReadByte(); //первый байт - группа операций:
                                    //  1 - клавиатура, 2 - кнопки мыши, 3 - позиция мыши и опрос клавиш,
                                    //  4 - переходы и вызовы, 5 - susp, return, halt, 6 - sleep, random, output
            var t2 = br.ReadByte(); //Второй - тип операции внутри группы.
                                    //  А если старший (8) бит установлен в 1, то операция была сконвертирована

            switch (t1)
            {
                // Keyboard group: plain codes load the expression-driven operations, and the Const
                // entries load their converted forms.
                case 1:
                    switch (t2)
                    {
                        case 1:
                            res = OperKey.Load(br);
                            break;
                        // KeyDown, KeyUp and KeyPress come from the OperNum enum. Key (1) is the
                        // only keyboard operation in this switch without a constant form.
                        case (byte)OperNum.KeyDown:
                            res = OperKeyDown.Load(br);
                            break;
                        case (byte)OperNum.KeyUp:
                            res = OperKeyUp.Load(br);
                            break;
                        case (byte)OperNum.KeyPress:
                            res = OperKeyPress.Load(br);
                            break;
                        case (byte)OperNum.ConstKeyDown:
                            res = OperConstKeyDown.Load(br);
                            break;
                        case (byte)OperNum.ConstKeyUp:
                            res = OperConstKeyUp.Load(br);
                            break;
                        case (byte)OperNum.ConstKeyPress:
                            res = OperConstKeyPress.Load(br);
                            break;
                        default:
                            throw new InvalidOperTException(t1, t2);
                    }
                    break;
                case 2:
                    switch (t2)
                    {
                        case 1:
                            res = OperMouse.Load(br);
                            break;
                        case 2:
                            res = OperMouseDown.Load(br);
                            break;
                        case 3:
                            res = OperMouseUp.Load(br);
                            break;
                        case 4:
                            res = OperMousePress.Load(br);
                            break;
                        // 2 | 0x80 is 130, so for example t1 = 2, t2 = 0x82 loads
                        // OperConstMouseDown. Only down, up and press have constant forms in this
                        // group. OperMouse (1) has none, so t2 = 0x81 falls to default and throws.
                        case 2  | 0x80:
                            res = OperConstMouseDown.Load(br);
                            break;
                        case 3  | 0x80:
                            res = OperConstMouseUp.Load(br);
                            break;
                        case 4  | 0x80:
                            res = OperConstMousePress.Load(br);
                            break;
                        default:
                            throw new InvalidOperTException(t1, t2);
                    }
                    break;
                case 3:
                    switch (t2)
                    {
                        case 1:
                            res = OperMousePos.Load(br);
                            break;
                        case 2:
                            res = OperGetKey.Load(br);
                            break;
                        case 3:
                            res = OperGetKeyTrigger.Load(br);
                            break;
                        case 4:
                            res = OperGetMousePos.Load(br);
                            break;

                        // In this group mouse position, key and key-trigger have constant forms.
                        // GetMousePos (4) has none, so t2 = 0x84 is rejected.
                        case 1 | 0x80:
                            res = OperConstMousePos.Load(br);
                            break;
                        case 2 | 0x80:
                            res = OperConstGetKey.Load(br);
                            break;
                        case 3 | 0x80:
                            res = OperConstGetKeyTrigger.Load(br);
                            break;
                        default:
                            throw new InvalidOperTException(t1, t2);
                    }
                    break;
                // These loaders resolve their targets through sbs, so the block array must already
                // be allocated when this runs. Of the four kinds, only call (3) has a constant
                // form, at 3 | 0x80.
                case (byte)OpType.call://В блоке перехода и вызова есть слов с индексом блока
                    switch (t2)
                    {
                        case 1:
                            res = OperJump.Load(br, sbs);
                            break;
                        case 2:
                            res = OperJumpIf.Load(br, sbs);
                            break;
                        case 3:
                            res = OperCall.Load(br, sbs);
                            break;
                        case (byte)OpCallType.iftp:
                            res = OperCallIf.Load(br, sbs);
                            break;
                        case 3 | 0x80:
                            res = OperConstCall.Load(br, sbs);
                            break;
                        default:
                            throw new InvalidOperTException(t1, t2);
                    }
                    break;
                // Susp, return and halt carry no operands. They are constructed directly, and
                // nothing after the two type bytes is read.
                case (byte)OpType.cont:
                    switch (t2)
                    {
                        case (byte)OpContType.susp:
                            res = new OperSusp();
                            break;
                        case (byte)OpContType.reta:
                            res = new OperReturn();
                            break;
                        case (byte)OpContType.halt:
                            res = new OperHalt();
                            break;
                        default:
                            throw new InvalidOperTException(t1, t2);
                    }
                    break;
                // Constant sleep and output have their own codes in this switch, while random has
                // no constant form.
                case (byte)OpType.misc:
                    switch (t2)
                    {
                        case (byte)OpMiscType.Sleep:
                            res = OperSleep.Load(br);
                            break;
                        case (byte)OpMiscType.Random:
                            res = OperRandom.Load(br);
                            break;
                        case (byte)OpMiscType.Output:
                            res = OperOutput.Load(br);
                            break;
                        case (byte)OpMiscType.SleepC:
                            res = OperConstSleep.Load(br);
                            break;
                        case (byte)OpMiscType.OutputC:
                            res = OperConstOutput.Load(br);
                            break;
                        default:
                            throw new InvalidOperTException(t1, t2);
                    }
                    break;
                // A group byte outside the six handled groups fails with both bytes recorded in
                // the exception.
                default:
                    throw new InvalidOperTException(t1, t2);
            }
            return res;
        }
    }
}
