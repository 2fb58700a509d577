
/*
 * Subclass of rstcli whose Run calls Device.SSDrive.DeleteAll once per instance before the first
 * tool run. The base constructor calls the virtual Run, so that deletion already happens during
 * construction.
 */
namespace SuperRAID.ISRT
{
    /// <summary>
    /// Summary description for rstcli.
    /// </summary>
    public class rstcli2 : rstcli
    {
        #region Constructors

        public rstcli2() : base()
        {
        }


        public rstcli2(string pathname) : base (pathname)
        {
        }

        #endregion
		
        #region CommandLine Members

        public override string Run(string args)
        {
			if (!_Deleted)
			{
                Device.SSDrive.DeleteAll();

				_Deleted = true;
			}

			return base.Run(args);
        }

        #endregion
		
        #region fields
		
		bool _Deleted;
				
        #endregion
    }
}
