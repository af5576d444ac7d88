/*
 * Keeps a pointer to a native XML archive object, moves through its nodes, and on Dispose shuts
 * the XML down and deletes the object. The other wrappers read the handle inside this object to
 * save and load their settings.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public class CXMLArchiveNet : IDisposable
    {
        //Member variable
        public unsafe CXMLArchiveDll *m_pXMLArchiveDll;

        /// <summary>
        /// Opens the archive file for reading, or starts a new one that Dispose writes to the file.
        /// </summary>
        public unsafe CXMLArchiveNet(string filename, enArchiveMode mode)
        {
            m_pXMLArchiveDll = Module1.InitXML(filename, mode);
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool aisDisposing)
        {
            // Only the public Dispose() passes true and reaches BasicDispose. With false, nothing
            // is released.
            if (aisDisposing)
                this.BasicDispose();
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        private unsafe void BasicDispose()
        {
            CXMLArchiveDll* pDll = m_pXMLArchiveDll;
            // A null pointer means there is no native object, so Dispose then does nothing.
            if (pDll != null)
            {
                // The XML is shut down while the object still exists, and only then is its memory
                // deleted.
                Module1.DisposeXML(pDll);
                Module1.delete(pDll);
                m_pXMLArchiveDll = null;
            }
        }

        // Additional routines
        public unsafe void SkipHeader()
        {
            Module1.SkipInnerHeader(this.m_pXMLArchiveDll);
        }

        /// <summary>
        /// Advances the native archive one node. Repeated calls walk forward through the file.
        /// </summary>
        public unsafe void ReadNext()
        {
            Module1.ReadNextNode(this.m_pXMLArchiveDll);
        }
    }
}
