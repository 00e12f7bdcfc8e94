using System;

namespace fallover
{
    /// <summary>
    /// Network settings passed between the settings window and the hosting ACP program.
    /// </summary>
    public class FailoverDataEventArgs : EventArgs
    {
        public string IP { get; set; }
        public bool FailoverSupport { get; set; }
        public string PrimaryIP { get; set; }
        public string SecondaryIP { get; set; }
        public string PrimaryDataIP { get; set; }
        public string SecondaryDataIP { get; set; }
    }

    /// <summary>
    /// Joins the settings window to the hosting ACP program: the host subscribes to
    /// OnSendDataToACP and OnAckDataFromACP, and hands its settings back through SendDataToCPU.
    /// </summary>
    public class Mediator
    {
        public event EventHandler<FailoverDataEventArgs> OnSendDataToACP;
        public event EventHandler<FailoverDataEventArgs> OnAckDataFromACP;
        public event EventHandler<FailoverDataEventArgs> OnSendDataToCPU;

        public void SendDataToACP(FailoverDataEventArgs args)
        {
            OnSendDataToACP?.Invoke(this, args);
        }

        /// <summary>
        /// Asks the host for its settings; it answers through SendDataToCPU.
        /// </summary>
        public void AckDataFromACP(FailoverDataEventArgs args)
        {
            OnAckDataFromACP?.Invoke(this, args);
        }

        public void SendDataToCPU(FailoverDataEventArgs args)
        {
            OnSendDataToCPU?.Invoke(this, args);
        }
    }
}
