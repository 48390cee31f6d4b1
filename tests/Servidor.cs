/*
 * Starts the server executable under mono with a port and user:password pairs, waits for its first
 * output line so no test connects before the host is open, and kills the process on Dispose. xUnit
 * builds the class fixture through the parameterless constructor, which takes a free port and the
 * single test account; the restart test uses the internal constructor to start several servers,
 * one after another, on one port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace KEd3coemBD.Tests
{
    /// <summary>Runs the built stand-in server under mono on a loopback port until disposed.</summary>
    public class Servidor : IDisposable
    {
        public const string Usuario = "ana";
        public const string Clave = "secreto";

        private readonly Process proceso;

        public int Puerto { get; }

        public Servidor() : this(PuertoLibre(), Usuario + ":" + Clave)
        {
        }

        internal Servidor(int puerto, string usuarios)
        {
            Puerto = puerto;
            string exe = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KEd3coemServer/bin/Debug/net48/KEd3coemServer.exe");
            proceso = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {puerto} {usuarios}") { RedirectStandardOutput = true });
            // ReadLine blocks until the server writes its first line, which it prints only after
            // opening the host; null means the process ended first.
            string linea = proceso.StandardOutput.ReadLine();
            if (linea == null || !linea.StartsWith("listening")) throw new InvalidOperationException("the stand-in server did not start: " + linea);
        }

        public static int PuertoLibre()
        {
            // Port 0 lets the operating system choose; the listener is stopped so that the server
            // can bind the port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int puerto = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return puerto;
        }

        public KEd3coem Conectar()
        {
            KEd3coem kEd3coem = new KEd3coem();
            kEd3coem.Set_Appserver("localhost", Puerto.ToString());
            // A failed login throws with the server's error text, so a test that cannot connect
            // shows why.
            if (kEd3coem.ProgramLogin(new object[] { Usuario, Clave }, out _, out string error) != 0) throw new InvalidOperationException(error);
            return kEd3coem;
        }

        public void Dispose()
        {
            proceso.Kill();
            // Waiting for the exit lets the port be freed before a new Servidor on the same port
            // starts.
            proceso.WaitForExit();
        }
    }
}
