/*
 * Gives each class T one shared instance, built on first access by finding T's parameterless
 * non-public constructor through reflection and invoking it inside a lock. Static fields belong to
 * each closed generic type, so Singleton<A> and Singleton<B> keep separate instances and locks. A
 * missing constructor, an internal one, or a failed lookup raises SingletonException before
 * anything is stored, so the next access tries again.
 */
using System;
using System.Reflection;

namespace SuperRAID.Common
{
    /// <summary>
    /// Singleton(Generics版)を定義する基底クラス。;
    /// </summary>
    /// <typeparam name="T">Singleton化したいクラス。T のコンストラクタはprivate(protected)でなければならない。</typeparam>
    public class Singleton<T> where T : class
    {
        /// <summary>
        /// Singleton が管理する唯一のインスタンス。
        /// </summary>
        static T _Instance;

        /// <summary>
        /// 排他制御。
        /// </summary>
        static object _Lock = new object();

        /// <summary>
        /// インスタンスを取得。
        /// </summary>
        public static T Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_Lock)
                    {
                        // The second null check inside the lock stops a thread that waited on the
                        // lock from building another instance after the first thread already did.
                        if (_Instance == null)
                        {
                            ConstructorInfo constructor = null;

                            try
                            {
                                // Non-Public Constructor を取得。
                                constructor = typeof(T).GetConstructor(
                                    BindingFlags.Instance | BindingFlags.NonPublic,
                                    null,
                                    new Type[0],
                                    null);
                            }
                            catch (Exception e)
                            {
                                // Singletonに対応したクラスのコンストラクタの引数は 0 でなければならない。

                                throw new SingletonException("", e);
                            }

                            // A public constructor is never returned here because the lookup asks
                            // only for non-public ones, while a protected internal constructor
                            // passes this test.
                            if (constructor == null || constructor.IsAssembly) // IsAssembly = Public in the same assembly;
                            {
                                // Non-Public Constructor が見つからなかったので、例外をはく。

                                throw new SingletonException(
                                    string.Format("A private or protected constructor is missing for '{0}'.", typeof(T).Name));
                            }

                            // この時点での lock は、インスタンスが 1 つだけ生成されることを保証する。

                            _Instance = (T)constructor.Invoke(null);
                        }
                    }
                }

                return _Instance;
            }
        }
    }
}
