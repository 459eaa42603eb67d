using System;
using System.Threading;
using VALMEBEX;

namespace Example
{
    /// <summary>
    /// Sends each whole number on the command line in network order from one UdpSocket to another
    /// on 127.0.0.1, and prints every datagram received as hex and as the number read back.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            UdpSocket receiver = new UdpSocket(false);
            UdpSocket sender = new UdpSocket(false);
            bool addressInUse;
            receiver.Bind("127.0.0.1", 0, out addressInUse);

            foreach (string arg in args)
            {
                ManualResetEventSlim completed = new ManualResetEventSlim();
                UdpReceiveArgs receiveArgs = new UdpReceiveArgs(null)
                {
                    OnSuccess = received =>
                    {
                        Console.WriteLine(BitAssistant.GetHexString(received.Buffer));
                        Console.WriteLine(BitAssistant.ToIntegerNetwork(received.Buffer, 0));
                    },
                    OnFailure = failed => Console.Error.WriteLine(failed.Exception.Message),
                    OnComplete = done => completed.Set()
                };
                receiver.ReceiveAsync(receiveArgs);
                sender.Send(BitAssistant.GetIntegerBytesNetwork(int.Parse(arg)), "127.0.0.1", receiver.LocalPort);
                completed.Wait(5000);
            }

            sender.Close();
            receiver.Close();
        }
    }
}
