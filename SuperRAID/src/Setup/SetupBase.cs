namespace SuperRAID.Setup
{
    /// <summary>
    /// One option's setup stage, run by SetupFacade's Running event.
    /// </summary>
    interface SetupBase
    {
        void Run(object sender, SetupEventArgs e);
    }
}
