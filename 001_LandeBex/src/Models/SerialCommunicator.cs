using System;
using System.ComponentModel;
using System.IO.Ports;
using LandeBex.Utils;

namespace LandeBex.Models;

public class SerialCommunicator : ICommunicator
{
    private Device device;

    private bool receiveHandlerActivated;

    protected SerialPort serialPort;

    private string str = "";

    public SerialCommunicator(Device device, SerialPort serialPort)
    {
        this.device = device;
        this.serialPort = serialPort;
        this.serialPort.BaudRate = 115200;
        this.serialPort.Parity = Parity.None;
        this.serialPort.StopBits = StopBits.One;
        this.serialPort.DataBits = 8;
        this.serialPort.Handshake = Handshake.None;
        this.serialPort.RtsEnable = true;
        this.serialPort.DtrEnable = true;
        this.serialPort.DiscardNull = true;
        // Frames end in "+#\r\n"; ReadLine in Receive waits for this sequence.
        this.serialPort.NewLine = "+#\r\n";
        this.serialPort.ReadTimeout = 5000;
        this.serialPort.WriteTimeout = 5000;
    }

    public SerialPort SerialPort
    {
        get
        {
            return serialPort;
        }
        set
        {
            if (serialPort != null)
            {
                serialPort.DataReceived -= SerialPort_DataReceived;
            }

            serialPort = value;
            if (serialPort != null)
            {
                serialPort.DataReceived += SerialPort_DataReceived;
            }

            OnPropertyChanged("SerialPort");
        }
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Events with nothing to read are ignored; otherwise the read blocks until one full frame
    /// arrives or the read times out.
    /// </summary>
    public void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
    {
        if (((SerialPort)sender).BytesToRead == 0)
        {
            return;
        }

        string msg = Receive();
        device.ParseMessage(msg);
        Console.WriteLine("SerialRecieveHandler: " + msg);
    }

    public void Close()
    {
        try
        {
            SerialPort?.Close();
        }
        catch (Exception)
        {
        }

        SerialPort = null;
    }

    /// <summary>
    /// Both buffers are cleared in either direction, so bytes received while the handler was off
    /// are dropped. Any status other than enabling from an off state, including a repeated true,
    /// takes the detach branch.
    /// </summary>
    public void SetReceiveHandler(bool status)
    {
        if (serialPort == null || !serialPort.IsOpen)
        {
            return;
        }

        if (status && !receiveHandlerActivated)
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
            serialPort.BaseStream.Flush();
            serialPort.DataReceived += SerialPort_DataReceived;
            receiveHandlerActivated = true;
        }
        else
        {
            serialPort.DiscardInBuffer();
            serialPort.DiscardOutBuffer();
            serialPort.BaseStream.Flush();
            serialPort.DataReceived -= SerialPort_DataReceived;
            receiveHandlerActivated = false;
        }
    }

    public string Receive()
    {
        try
        {
            // Older firmware, and the initial version value, send no terminator, so whatever bytes
            // are available are taken as one message. The loop spins on the CPU with no timeout.
            if (device.FirmwareVersion < MessageHelper.FirmwareVersionWithoutTerminationString || device.FirmwareVersion == MessageHelper.InitialFirmwareVersion)
            {
                do
                {
                }
                while (serialPort.BytesToRead == 0);
                return serialPort.ReadExisting();
            }

            return serialPort.ReadLine();
        }
        catch
        {
            return null;
        }
    }

    public void Send(string msg)
    {
        // A 16-character message has its terminator stripped, then gets ";" and the terminator
        // appended again. TrimEnd with a string removes the trailing characters '+', '#', '\r' and
        // '\n' one by one, not the sequence as a whole.
        if (msg.Length == 16)
        {
            msg = msg.TrimEnd("+#\r\n");
            msg += ";+#\r\n";
        }

        SerialPort?.Write(msg);
    }

    public string GetMetaInformation()
    {
        return SerialPort?.PortName.ToString();
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
