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

            // The log entry is written before sending, so it appears even if the send throws.
            // ExecuteCommand throws InvalidOperationException when the service is missing or not
            // running. The service control manager only passes on custom codes from 128 to 255,
            // so ServiceCommand values have to stay in that range.
            _serviceController.ExecuteCommand((int)command);
        }
    }
}
