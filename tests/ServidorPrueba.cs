/*
 * Starts AppServer.exe under mono with the port and the fixed user and password, collects its
 * standard output on a background thread, and lets tests wait for a printed line. The constructor
 * starts the process and throws TimeoutException when the "Escuchando" line doesn't appear within
 * 20 seconds. After Dispose kills the process, Iniciar can start it again on the same port, and it
 * clears the kept lines so Imprimio sees only output from the new run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KNmPasagBD.Pruebas
{
    /// <summary>
    /// Runs the stand-in app server (AppServer.exe, beside the tests) under mono on a free local
    /// port and keeps the lines it prints since its last start.
    /// </summary>
    public class ServidorPrueba : IDisposable
    {
        public const string Usuario = "usuario";
        public const string Clave = "clave";
        /// <summary>
        /// Chosen once per instance and kept across restarts.
        /// </summary>
        public readonly string Puerto = PuertoLibre();
        private readonly List<string> lineas = new List<string>();
        private Process proceso;

        public ServidorPrueba()
        {
            Iniciar();
        }

        public static string PuertoLibre()
        {
            // Port 0 makes the system pick a free port; stopping the listener releases it for the
            // server to bind.
            var escucha = new TcpListener(IPAddress.Loopback, 0);
            escucha.Start();
            string puerto = ((IPEndPoint)escucha.LocalEndpoint).Port.ToString();
            escucha.Stop();
            return puerto;
        }

        public void Iniciar()
        {
            // Locked because the reader thread adds lines at the same time.
            lock (lineas)
            {
                lineas.Clear();
            }
            proceso = Process.Start(new ProcessStartInfo("mono", "AppServer.exe " + Puerto + " " + Usuario + " " + Clave)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
            });
            var salida = proceso.StandardOutput;
            // The loop ends when stdout closes at process exit; as a background thread it doesn't
            // keep the test run alive.
            new Thread(() =>
            {
                string linea;
                while ((linea = salida.ReadLine()) != null)
                {
                    lock (lineas)
                    {
                        lineas.Add(linea);
                    }
                }
            }) { IsBackground = true }.Start();
            if (!Imprimio("Escuchando"))
            {
                throw new TimeoutException("El servidor de prueba no inició");
            }
        }

        /// <summary>Waits up to 20 seconds for a printed line that starts with inicio.</summary>
        public bool Imprimio(string inicio)
        {
            // Polls until a line matches and returns false after 20000 ms; any line since the last
            // start counts, including ones printed by earlier calls.
            return SpinWait.SpinUntil(() =>
            {
                lock (lineas)
                {
                    return lineas.Exists(l => l.StartsWith(inicio));
                }
            }, 20000);
        }

        public void Dispose()
        {
            proceso.Kill();
            // Waits until the process has ended, so a following Iniciar does not start while the
            // old one still runs.
            proceso.WaitForExit();
        }
    }
}
