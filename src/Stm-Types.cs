using System;
using System.Collections.Generic;
using System.Linq;
using ExprParser_implementation______;

namespace StmParser
{
    /// <summary>
    /// Операция вызова: после неё выполнение продолжается в следующем блоке
    /// </summary>
    public interface ICallOper { }
    /// <summary>
    /// Операция перехода или вызова
    /// </summary>
    public interface IJumpCallOper { }
    /// <summary>
    /// Операция, после которой строки блока не выполняются
    /// </summary>
    public interface IContextJumpOper { }
    /// <summary>
    /// Конструкция, ссылающаяся на блоки
    /// </summary>
    public interface IFileRefStm
    {
        IEnumerable<StmBlockRef> GetRefs();
    }
    /// <summary>
    /// Интерпретатор скрипта
    /// </summary>
    public interface IScript { }

    /// <summary>
    /// Тип сравнения в CallIf и JumpIf
    /// </summary>
    public enum comprT : byte { equ = 1, less = 2, more = 3 }

    public delegate void OutputSink(string text);
    public delegate void SuspendedCallback();
    public delegate void StopCallback();

    /// <summary>
    /// Группы операций в двоичном виде
    /// </summary>
    public enum OpType : byte { call = 4, cont = 5, misc = 6 }
    public enum OpCallType : byte { iftp = 4 }
    public enum OpContType : byte { susp = 1, reta = 2, halt = 3 }
    public enum OpMiscType : byte { Sleep = 1, Random = 2, Output = 3, SleepC = 0x81, OutputC = 0x83 }
    public enum OpDrctType : byte { FileRef = 1 }
    public enum OperNum : byte { KeyDown = 2, KeyUp = 3, KeyPress = 4, ConstKeyDown = 0x82, ConstKeyUp = 0x83, ConstKeyPress = 0x84 }

    /// <summary>
    /// Позиция и имя файла с исходным текстом
    /// </summary>
    public sealed class ScriptFileNamePos { }

    /// <summary>
    /// Выражение на краю области контекста
    /// </summary>
    public sealed class ExprContextArea { }

    public static class MiscData
    {
        /// <summary>
        /// Точка экрана, как POINT в User32.dll
        /// </summary>
        public struct Point { public int X, Y; }
    }

    public static class SUtils
    {
        /// <summary>
        /// Разбирает текст вида [a,b,[c,d]] в массив: вложенные скобки дают вложенные массивы, остальное - строки
        /// </summary>
        public static object[] GetOperParams(string s)
        {
            var res = new object[0];
            s = s.Trim();
            s = s.Substring(1, s.Length - (s.EndsWith("]") ? 2 : 1)).Trim();
            if (s != "")
                res = s.SmartSplit(",", -1).Select(p => p.Trim()).Select(p => p.StartsWith("[") ? (object)GetOperParams(p) : p).ToArray();
            return res;
        }
        public static T[] NewArray<T>(int l) => new T[l];
        /// <summary>
        /// Значение настолько близко к нулю, что им можно пренебречь
        /// </summary>
        public static bool IsToleranceValue(double v) => Math.Abs(v) < 1e-9;
    }
}
