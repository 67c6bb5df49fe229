// Stand-in for the Bluegiga BGLib library for BLED112 dongles, which no registry here serves:
// it builds the BGAPI command packets RENTERO sends and writes them to the serial port, and
// holds the event arguments of the ATT client events.
using System.IO.Ports;

namespace Bluegiga
{
    public class BGLib
    {
        public void SendCommand(SerialPort port, byte[] command)
        {
            port.Write(command, 0, command.Length);
        }

        public byte[] BLECommandConnectionDisconnect(byte connection)
        {
            return Packet(3, 0, connection);
        }

        public byte[] BLECommandConnectionGetRssi(byte connection)
        {
            return Packet(3, 1, connection);
        }

        public byte[] BLECommandGAPEndProcedure()
        {
            return Packet(6, 4);
        }

        public byte[] BLECommandGAPSetMode(byte discover, byte connect)
        {
            return Packet(6, 1, discover, connect);
        }

        public byte[] BLECommandATTClientAttributeWrite(byte connection, ushort atthandle, byte[] data)
        {
            byte[] payload = new byte[4 + data.Length];
            payload[0] = connection;
            payload[1] = (byte)atthandle;
            payload[2] = (byte)(atthandle >> 8);
            payload[3] = (byte)data.Length;
            data.CopyTo(payload, 4);
            return Packet(4, 5, payload);
        }

        // header: message type 0 (command), payload length, class, command; then the payload
        private static byte[] Packet(byte cls, byte cmd, params byte[] payload)
        {
            byte[] packet = new byte[4 + payload.Length];
            packet[1] = (byte)payload.Length;
            packet[2] = cls;
            packet[3] = cmd;
            payload.CopyTo(packet, 4);
            return packet;
        }
    }
}

namespace Bluegiga.BLE.Events.ATTClient
{
    public class GroupFoundEventArgs : System.EventArgs
    {
        public ushort start;
        public ushort end;
    }

    public class AttributeValueEventArgs : System.EventArgs
    {
        public byte[] value;
    }

    public class ProcedureCompletedEventArgs : System.EventArgs
    {
    }
}
