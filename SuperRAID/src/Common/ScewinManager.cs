/*
 * Hands out one lazily created ScewinManager through Instance, using double-checked locking on
 * _Syncobject. The volatile field makes other threads see the finished object. The constructor is
 * public, so other instances can still be made, and the class holds no state.
 */
using System.Management;

namespace SuperRAID.Common
{
    internal class ScewinManager
    {
        private static volatile ScewinManager _Instance;
        private static object _Syncobject = new object();

        #region Destructor

        ~ScewinManager()
        {
        }

        #endregion

        #region Constructor

        public ScewinManager()
        {

        }

        #endregion

        public static ScewinManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_Syncobject)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new ScewinManager();
                        }
                    }
                }

                return _Instance;
            }
        }
    }
}
