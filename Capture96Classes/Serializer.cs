/*
 * Writes objects as XML files and reads them back, either plainly or with the first Measurement
 * element encrypted. The crypto variants serialize in plain form first, then reload the file,
 * replace that element with an XML Encryption EncryptedData element using the AES key from
 * buildKey, and overwrite the file. Reading reverses this: the file on disk is decrypted,
 * deserialized and encrypted again. The shared static key is rebuilt on every encrypt and decrypt
 * call, while the public Encrypt and Decrypt work with any supplied document and key.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Xml.Serialization;

using System.Windows.Markup;


namespace Capture96Classes
{
    public class Serializer
    {
        /// <summary>
        /// Shared by encrypt and decrypt; it is null until the first buildKey call and gets a new
        /// instance on every call.
        /// </summary>
        static public RijndaelManaged key = null;

        /// <summary>
        /// Derives IV and key from a fixed password and salt with PBKDF2 through
        /// Rfc2898DeriveBytes. Because the inputs are fixed, every call yields the same bytes, so a
        /// file encrypted after one call decrypts with the key from a later one.
        /// </summary>
        private static void buildKey() 
        {
            {
                // A new instance has the default 128-bit block and 256-bit key sizes. The
                // derivation below therefore takes 16 bytes for the IV first and 32 bytes for the
                // key next; reading them in the other order would give different bytes and leave
                // existing files undecryptable.
                key = new RijndaelManaged();

                // The password
                string password = "PLACEHOLDER_PASSWORD";
                // Create the bytes from the pass using some random salt
                byte[] saltBytes = UTF8Encoding.UTF8.GetBytes("PLACEHOLDER_SALT");
                // Create our Deriver to generate keys (128 bit block size)
                Rfc2898DeriveBytes dKey = new Rfc2898DeriveBytes(password, saltBytes);

                // Set the IV always to keysize / 8
                key.IV = dKey.GetBytes(key.BlockSize / 8);
                // Then the Key
                key.Key = dKey.GetBytes(key.KeySize / 8);
            }
        }


        /// <summary>
        /// Encrypts the first Measurement element of an existing XML file and overwrites the file.
        /// The element name is fixed here, so only documents that contain a Measurement element can
        /// be written encrypted.
        /// </summary>
        private static void encrypt(string fileName)
        {
            buildKey();


            XmlDocument doc = new XmlDocument();
            // With no resolver, Load does not fetch external resources such as a referenced DTD.
            doc.XmlResolver = null;
            doc.Load(fileName);
            // when setting a new measurement setting config element to the document, the configuration element must be renamed also
            Serializer.Encrypt(doc, "Measurement", key);
            // finally rewrite the file
            TextWriter tw = new StreamWriter(fileName);
            doc.Save(tw);
            tw.Close();

        }

        /// <summary>
        /// Reverses encrypt: decrypts the first EncryptedData element with the rebuilt key and
        /// overwrites the file with the plain XML.
        /// </summary>
        private static void decrypt(string fileName)
        {
            buildKey();

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(fileName);

            // Decrypt the element
            Serializer.Decrypt(doc, key);
            // finally rewrite the file
            TextWriter tw = new StreamWriter(fileName);
            doc.Save(tw);
            tw.Close();
        }


        /// <summary>
        /// Writes plain XML first and encrypts it in a second pass, so the file holds unencrypted
        /// content until encrypt finishes. If the serialized XML has no Measurement element,
        /// encrypt throws and the plain file stays as written.
        /// </summary>
        public static void SerializeObjectToCryptoFile(object objectRef, string fileName)
        {
            try
            {
                XmlSerializer s = new XmlSerializer(objectRef.GetType());
                using (TextWriter tw = new StreamWriter(fileName))
                    s.Serialize(tw, objectRef);

                encrypt(fileName);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Decrypts the file on disk, deserializes it, then re-encrypts it in the finally block, so
        /// the file returns to encrypted form even when deserialization fails. If decrypt throws
        /// before writing, for example on a file with no EncryptedData element, the finally is not
        /// reached and the file is unchanged.
        /// </summary>
        public static object DeserializeObjectFromCryptoFile(string fileName, Type type)
        {
            object objectRef = null;
            try
            {
                decrypt(fileName);
                try
                {
                    XmlSerializer s = new XmlSerializer(type);
                    using (TextReader tr = new StreamReader(fileName))
                        objectRef = s.Deserialize(tr);
                }
                finally
                {
                    // encrypt it ones again, also when it could not be read
                    encrypt(fileName);
                }

                return objectRef;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Plain counterpart that reads the whole file with XmlSerializer for the given type; the
        /// caller casts the returned object.
        /// </summary>
        public static object DeserializeObjectFromFile(string fileName, Type type)
        {
            object objectRef = null;
            try
            {
                XmlSerializer s = new XmlSerializer(type);
                using (TextReader tr = new StreamReader(fileName))
                    objectRef = s.Deserialize(tr);
                return objectRef;
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Plain counterpart used by Method.SaveToFile; StreamWriter overwrites any existing file.
        /// </summary>
        public static void SerializeObjectToFile(object objectRef, string fileName)
        {
            try
            {
                var s = new System.Xml.Serialization.XmlSerializer(objectRef.GetType());
                using (System.IO.TextWriter tw = new System.IO.StreamWriter(fileName))
                    s.Serialize(tw, objectRef);
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }

        /// <summary>
        /// Replaces the first element named ElementName with an EncryptedData element holding that
        /// whole element, tag included, encrypted with Key. The algorithm URI written into it is
        /// chosen from Key's type so that Decrypt can read the data back.
        /// </summary>
        public static void Encrypt(XmlDocument Doc, string ElementName, SymmetricAlgorithm Key)
        {
            // Check the arguments.
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (ElementName == null)
                throw new ArgumentNullException("ElementToEncrypt");
            if (Key == null)
                throw new ArgumentNullException("Alg");

            // Find the element by name 
            XmlElement elementToEncrypt = Doc.GetElementsByTagName(ElementName)[0] as XmlElement;

            // Throw an XmlException if the element was not found.
            if (elementToEncrypt == null)
            {
                // GetElementsByTagName gives an empty list when nothing matches, and its indexer
                // then returns null, which leads here.
                throw new XmlException("The specified element was not found");
            }

            //////////////////////////////////////////////////
            // Create a new instance of the EncyrptedXml class
            // and use it to encrypt the XmlElement with the 
            // symmetric key.

            EncryptedXml eXml = new EncryptedXml();

            // Passing false encrypts the element itself rather than only its content, matching
            // ReplaceElement below.
            byte[] encryptedElement = eXml.EncryptData(elementToEncrypt, Key, false);

            ////////////////////////////////////////////////
            // Construct an EncryptedData object and populate
            // it with the desired encryption information.

            EncryptedData edElement = new EncryptedData();
            // XmlEncElementUrl marks the payload as a whole element, so decryption restores an
            // element rather than only content.
            edElement.Type = EncryptedXml.XmlEncElementUrl;

            // Create an EncryptionMethod element so that the 
            // receiver knows which algorithm to use for decryption.
            // Determine what kind of algorithm is being used and
            // supply the appropriate URL to the EncryptionMethod element.

            string encryptionMethod = null;

            // TripleDES is tested before DES. For the RijndaelManaged key from buildKey, KeySize
            // is 256, so the AES-256 URI is written.
            if (Key is TripleDES)
            {
                encryptionMethod = EncryptedXml.XmlEncTripleDESUrl;
            }
            else if (Key is DES)
            {
                encryptionMethod = EncryptedXml.XmlEncDESUrl;
            }
            else if (Key is Rijndael)
            {
                switch (Key.KeySize)
                {
                    case 128:
                        encryptionMethod = EncryptedXml.XmlEncAES128Url;
                        break;
                    case 192:
                        encryptionMethod = EncryptedXml.XmlEncAES192Url;
                        break;
                    case 256:
                        encryptionMethod = EncryptedXml.XmlEncAES256Url;
                        break;
                }
            }
            else
            {
                // Throw an exception if the transform is not in the previous categories
                throw new CryptographicException("The specified algorithm is not supported for XML Encryption.");
            }

            edElement.EncryptionMethod = new EncryptionMethod(encryptionMethod);

            // Add the encrypted element data to the 
            // EncryptedData object.
            edElement.CipherData.CipherValue = encryptedElement;

            ////////////////////////////////////////////////////
            // Replace the element from the original XmlDocument
            // object with the EncryptedData element.
            EncryptedXml.ReplaceElement(elementToEncrypt, edElement, false);
        }

        //********************************************************
        // 
        // Decrypt Method
        //
        //********************************************************
        /// <summary>
        /// Decrypt the XML fragment contained. 
        /// </summary>
        /// <param name="Doc">The XmlDocument that contains an encrypted XML element.</param>
        /// <param name="Alg">The SymmetricAlgorithm object to use to decrypt the element. 
        /// You must use the same key that was used to encrypt the element.</param>
        public static void Decrypt(XmlDocument Doc, SymmetricAlgorithm Alg)
        {
            // Check the arguments.  
            if (Doc == null)
                throw new ArgumentNullException("Doc");
            if (Alg == null)
                throw new ArgumentNullException("Alg");

            // Find the EncryptedData element in the XmlDocument.
            XmlElement encryptedElement = Doc.GetElementsByTagName("EncryptedData")[0] as XmlElement;

            // If the EncryptedData element was not found, throw an exception.
            if (encryptedElement == null)
            {
                // Reached when the document holds no EncryptedData element, such as a file that
                // was never encrypted.
                throw new XmlException("The EncryptedData element was not found.");
            }

            // Create an EncryptedData object and populate it.
            EncryptedData edElement = new EncryptedData();
            // LoadXml reads back the algorithm URI and cipher value that Encrypt wrote.
            edElement.LoadXml(encryptedElement);

            // Create a new EncryptedXml object.
            EncryptedXml exml = new EncryptedXml();

            // Decrypt the element using the symmetric key.
            byte[] rgbOutput = exml.DecryptData(edElement, Alg);

            // Replace the encryptedData element with the plaintext XML element.
            exml.ReplaceData(encryptedElement, rgbOutput);
        }

    }
}
