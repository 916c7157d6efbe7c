/*
 * Installs the certificates from an embedded PFX resource into the current user's personal
 * certificate store. It then writes an embedded user.xml resource into a folder under the roaming
 * application data directory. The outcome is appended to a daily log file. Success exits with 1;
 * any exception is logged and printed, waits for a key press, and exits with -1.
 */
namespace DalriDor
{
    using System;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;

    internal class Program
    {
        private static int Main(string[] args)
        {
            // The name has no directory, so the log goes to the process's current working
            // directory, one file per calendar day.
            string LogFileName = DateTime.Now.ToString("yyyyMMdd") + "-DalriDor.log";

            try
            {
                var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                X509Certificate2Collection certCollection = new X509Certificate2Collection();
                // PersistKeySet keeps the private keys after this collection is released, so the
                // stored certificates keep their keys. A wrong password makes Import throw, which
                // sends control to the catch block.
                certCollection.Import(Properties.Resources.obradexclient, "<pfx-password>", X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet);

                store.Open(OpenFlags.ReadWrite);

                foreach (X509Certificate2 cert in certCollection)
                {
                    Console.WriteLine("Subject is: '{0}'", cert.Subject);
                    Console.WriteLine("Issuer is:  '{0}'", cert.Issuer);
                    store.Add(cert);
                }

                store.Close();

                // The trailing backslash lets "user.xml" be joined by plain string concatenation
                // below.
                string xmlPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"SIGNificant Client\");

                // Every branch ends with user.xml holding the embedded content; only the first
                // branch also creates the directory.
                if (!Directory.Exists(xmlPath))
                {
                    Directory.CreateDirectory(xmlPath);                    
                    File.WriteAllText(xmlPath + "user.xml", Properties.Resources.user);
                }
                else
                {
                    xmlPath = xmlPath + "user.xml";
                    if (File.Exists(xmlPath))
                    {
                        File.Delete(xmlPath);                        
                        File.WriteAllText(xmlPath, DalriDor.Properties.Resources.user);
                    }
                    else
                    {
                        File.WriteAllText(xmlPath, DalriDor.Properties.Resources.user);                        
                    }
                }

                Console.WriteLine("-----");
                Console.WriteLine("Aggiornamento Certificato effettuato con successo... ");
                Console.WriteLine("-----");
                WriteLog("Aggiornamento Certificato effettuato con successo... ", LogFileName);
                return 1;
            }
            catch (Exception strException)
            {
                WriteLog(strException.ToString(), LogFileName);
                Console.Write(strException.ToString());
                Console.WriteLine("-----");
                Console.WriteLine("Premi un tasto per uscire... ");
                // Waiting for a key keeps the console open so the error can be read.
                Console.ReadKey();
                return -1;
            }
        }

        /// Writes the specified string message to log file.
        private static void WriteLog(string strMessage, string logPath)
        {
            // FileMode.Append creates the file if it is missing, otherwise writes after its
            // existing content.
            using (StreamWriter objStreamWriter = new StreamWriter(new FileStream(logPath, FileMode.Append)))
            {
                objStreamWriter.WriteLine("{0}", DateTime.Now.ToString() + " - " + strMessage);
            }
        }
    }    
}
