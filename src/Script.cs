using PABCSystem;
using PABCSystem_implementation______;
using System.Runtime.CompilerServices;
using ExprParser;

namespace StmParser
{
    /// <summary>
    /// Находится между всеми операциями. В нем происходит обработка задержек (необходимость ожидания), вывод информации
    /// </summary>
    public struct ExecParams
    {
        public bool debug;
        public bool SupprIO;
        /// <summary>
        /// Equality compares only the two flags, and != is its exact negation.
        /// </summary>
        public static bool operator ==(ExecParams a, ExecParams b)
        {
            if (a.debug != b.debug) return false;
            if (a.SupprIO != b.SupprIO) return false;
            return true;
        }
        public static bool operator !=(ExecParams a, ExecParams b)
        {
            if (a.debug != b.debug) return true;
            if (a.SupprIO != b.SupprIO) return true;
            return false;
        }
    }

    /// <summary>
    /// Содержит в себе информацию о происходящем вводе/выводе во время его эмуляции. Состоит из координат курсора мыши и состояния всех клавиш
    /// </summary>
    public sealed class SuppressedIOData
    {
        public double MouseX;
        public double MouseY;
        /// <summary>
        /// One state byte per possible key code, 0 to 255.
        /// </summary>
        public byte[] KeyStates = new byte[256];
    }
}
