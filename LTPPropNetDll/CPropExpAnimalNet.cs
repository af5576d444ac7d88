/*
 * Wraps a native animal settings object that holds an age and its unit as two separate unsigned
 * values. It writes them to, or reads them from, the shared XML archive through the handle inside
 * a CXMLArchiveNet. Dispose(true) hands cleanup to BasicDispose.
 */
using System;
using System.Runtime.InteropServices;

namespace LTPPropNetDll
{
    public partial class CPropExpAnimalNet : System.IDisposable
    {
        // Member variables
        unsafe private CPropExpAnimal* m_pPropExpAnimal;

        // Additional routines to access member variables
        unsafe public void Save(CXMLArchiveNet XMLArchiveNet)
        {
            // Reads the handle through the archive's native pointer, so the archive must not be
            // disposed yet.
            Module1.Save(m_pPropExpAnimal, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public int Load(CXMLArchiveNet XMLArchiveNet)
        {
            return Module1.Load(m_pPropExpAnimal, XMLArchiveNet.m_pXMLArchiveDll->m_hHandle);
        }
        unsafe public uint GetAge()
        {
            // The age number alone does not say what unit it is in. Read GetAgeUnit alongside it.
            return Module1.GetAge(m_pPropExpAnimal);
        }
        unsafe public uint GetAgeUnit()
        {
            return Module1.GetAgeUnit(m_pPropExpAnimal);
        }
        unsafe public void SetAge(uint age)
        {
            // Sets only the number. The unit is set separately through SetAgeUnit.
            Module1.SetAge(m_pPropExpAnimal, age);
        }
        unsafe public void SetAgeUnit(uint ageUnit)
        {
            Module1.SetAgeUnit(m_pPropExpAnimal, ageUnit);
        }

        // Constructors and Destructors
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool aisDisposing)
        {
            if (aisDisposing)
                this.BasicDispose();
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
