using System;
using System.ServiceProcess;
using SuperRAID.Common;
using SuperRAID.Log;

namespace SuperRAID.Common
{
    /// <summary>
    /// 事件處理程序 Delegate。
    /// </summary>
    /// <param name="sender">呼叫的實體。</param>
    /// <param name="e">事件的資料。</param>
    public delegate void EventHandler(object sender, EventArgs e);

    /// <summary>
    /// SuperRAID Service Client.
    /// </summary>
    public class ServiceClient
    {
        private ServiceController _serviceController;

        /// <summary>
        /// ServiceClient Constructor
        /// </summary>
        /// <param name="serviceName">Serice name.</param>
        public ServiceClient(String serviceName)
        {
            //設定服務名稱。
            _serviceController = new ServiceController(serviceName);

            _serviceController.ServiceName = serviceName;
        }

        /// <summary>
        /// 傳送自訂命令給服務。
        /// </summary>
        /// <param name="command">Service command.</param>
        public void Execute(ServiceCommand command)
        {
            //Log who call me
            EventLogManager.Instance.WriteEntry(command.ToString());

            // Every command is sent: the listed ones by their own case, any other by the default
            // case. The log entry is written before sending, so it appears even if the send
            // throws.
            switch (command)
            {
                case ServiceCommand.RSTEnable:
                    // ExecuteCommand throws InvalidOperationException when the service is missing
                    // or not running. The service control manager only passes on custom codes from
                    // 128 to 255, so ServiceCommand values have to stay in that range.
                    _serviceController.ExecuteCommand((int)ServiceCommand.RSTEnable);
                    break;
                case ServiceCommand.RSTDriver:
                    _serviceController.ExecuteCommand((int)ServiceCommand.RSTDriver);
                    break;

                case ServiceCommand.RSTShrink:
                    _serviceController.ExecuteCommand((int)ServiceCommand.RSTShrink);
                    break;

                case ServiceCommand.RAIDEnable:
                    _serviceController.ExecuteCommand((int)ServiceCommand.RAIDEnable);
                    break;

                case ServiceCommand.RAIDDisable:
                    _serviceController.ExecuteCommand((int)ServiceCommand.RAIDDisable);
                    break;

                case ServiceCommand.ISRTEnable:
                    _serviceController.ExecuteCommand((int)ServiceCommand.ISRTEnable);
                    break;

                case ServiceCommand.ISRTDisable:
                    _serviceController.ExecuteCommand((int)ServiceCommand.ISRTDisable);
                    break;

                //int 型要做 cast。  
                case ServiceCommand.DeleteBIOSStatus:
                    _serviceController.ExecuteCommand((int)ServiceCommand.DeleteBIOSStatus);
                    break;

                //int 型要做 cast。  
                case ServiceCommand.DeleteShrinkIni:
                    _serviceController.ExecuteCommand((int)ServiceCommand.DeleteShrinkIni);
                    break;

                //int 型要做 cast。  
                case ServiceCommand.CheckSystemIntegrity:
                    _serviceController.ExecuteCommand((int)ServiceCommand.CheckSystemIntegrity);
                    break;

                default:
                    _serviceController.ExecuteCommand((int)command);
                    break;
            }
        }
    }
}
