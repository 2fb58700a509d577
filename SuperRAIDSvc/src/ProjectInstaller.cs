/*
 * Found through RunInstaller(true) during install; registers an automatically started LocalSystem
 * service.
 */
using System.ComponentModel;
using System.Configuration.Install;

namespace SuperRAIDSvc
{
    [RunInstaller(true)]
    public partial class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }
    }
}
