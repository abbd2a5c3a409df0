// Stand-in for the application server: hosts Servicio at net.tcp://localhost:PORT/KNmPasagWCF.
// Start: AppServer.exe PORT USER PASSWORD
using System;
using System.ServiceModel;
using System.Threading;
using KactusDiscovery;
using KNmPasagBD.ServiceReference;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Servicio.Usuario = args[1];
            Servicio.Clave = args[2];
            var host = new ServiceHost(typeof(Servicio));
            string direccion = "net.tcp://localhost:" + args[0] + "/KNmPasagWCF";
            var punto = host.AddServiceEndpoint(typeof(IAppServerContract), new NetTcpBinding(SecurityMode.None), direccion);
            SerializadorTiposConocidos.Aplicar(punto.Contract);
            host.Open();
            Console.WriteLine("Escuchando en " + direccion);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
