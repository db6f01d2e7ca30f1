/*
 * Runs the server executable under mono as a child process, on a port from PuertoLibre and with a
 * temporary file as its SQLite database. Because the database lives in a file, tables survive a
 * Detener followed by Arrancar. Dispose kills the process and deletes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KSoProbaBD;
using Xunit;

namespace KSoProbaBD.Tests
{
    /// <summary>
    /// El servidor stand-in (stubs/KSoProbaWCF) corriendo con mono en un puerto libre y con una base propia
    /// </summary>
    public sealed class Servidor : IDisposable
    {
        static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KSoProbaWCF/bin/Debug/net48/KSoProbaWCF.exe");

        public readonly int Puerto = PuertoLibre();
        readonly string Base = Path.GetTempFileName();
        Process proceso;

        public Servidor() { Arrancar(); }

        public static int PuertoLibre()
        {
            TcpListener escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
            escucha.Stop();
            return puerto;
        }

        public void Arrancar()
        {
            proceso = Process.Start(new ProcessStartInfo("mono", $"\"{Exe}\" {Puerto} \"{Base}\"") { RedirectStandardOutput = true });
            // This read blocks until the server prints its first line, which it writes after
            // host.Open, so callers connect only once the endpoint is listening.
            proceso.StandardOutput.ReadLine(); // "Escuchando en ..."
        }

        public void Detener()
        {
            proceso.Kill();
            proceso.WaitForExit();
        }

        /// <summary>
        /// Un KSoProba como lo crea el cliente, ya con su sesión iniciada
        /// </summary>
        public KSoProba Conectar()
        {
            KSoProba proba = new KSoProba();
            proba.Set_Appserver("localhost:" + Puerto, "KSoProbaWCF");
            // If the login fails, this assert fails the test that called Conectar.
            Assert.Equal(0, proba.ProgramLogin(new object[] { "ana", "NOMINA" }, out object datos, out string error));
            return proba;
        }

        public void Dispose()
        {
            Detener();
            File.Delete(Base);
        }
    }
}
