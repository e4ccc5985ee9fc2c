using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace TemplateObjet
{
    /// <summary>
    /// Objet sérialisable en XML (XmlSerializer) : paramètres des tâches cron, configurations...
    /// </summary>
    public abstract class SerializableXml<T> where T : SerializableXml<T>
    {
        /// <summary>
        /// Charge l'objet depuis son XML ; null si le XML est vide ou illisible.
        /// </summary>
        public static T LoadFromXML(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                return null;
            try
            {
                using (var lecteur = new StringReader(xml))
                    return (T)new XmlSerializer(typeof(T)).Deserialize(lecteur);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static T LoadFromXML(Stream flux)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(flux);
        }

        public void SaveAsXML(Stream flux)
        {
            new XmlSerializer(typeof(T)).Serialize(flux, this);
        }

        public string ToXml()
        {
            var sb = new StringBuilder();
            using (var ecrivain = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true }))
                new XmlSerializer(typeof(T)).Serialize(ecrivain, this);
            return sb.ToString();
        }
    }
}
