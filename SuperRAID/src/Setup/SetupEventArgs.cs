using System;
using System.Collections;

namespace SuperRAID.Setup
{
    /// <summary>
    /// 傳遞的參數類型。
    /// </summary>
    public class SetupEventArgs : EventArgs
    {
        /// <summary>
        /// 傳遞值。
        /// </summary>
        public BitArray Value;
    }
}
