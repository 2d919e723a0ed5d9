/*
 * Internal contract that ControlModbus implements: connection control, serial and retry settings,
 * and the two register views; PortName is write-only here.
 */
namespace ModbusController
{
    interface IModbusDriver
    {
        void Connect();

        void Disconnect();

        int BaudRate { get; set; }

        Register HoldingRegister { get; }

        Register InputRegister { get; }

        bool IsConnected { get; }

        string PortName { set; }

        int Retries { get; set; }

        int TimeOut { get; set; }

        int WaitToRetry { get; set; }
    }
}
