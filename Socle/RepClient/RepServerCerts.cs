/*
 * Keeps the recognized server certificates as base-64 DER strings, serialized as XML.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using TemplateObjet;

namespace RepClient
{
    /// <summary>Certificats des services de réplication reconnus (server-keys.xml), en DER base 64.</summary>
    public class RepServerCerts : SerializableXml<RepServerCerts>
    {
        public List<string> Certificats = new List<string>();

        public void Add(X509Certificate2 certificat)
        {
            string der = Convert.ToBase64String(certificat.RawData);
            // Comparison is by exact string, so adding the same certificate twice stores it once.
            if (!Certificats.Contains(der))
                Certificats.Add(der);
        }
    }
}
