/*
 * Provides one shared object that forwards reads, writes and value-name listings for
 * HKEY_LOCAL_MACHINE to CagRegistryUtil, passing Microsoft.Win32.Registry.LocalMachine on each
 * call. Key paths come from the static m_RootRegistryKey, used alone or with a SubKey appended.
 * The root is read afresh at every call, so changing it redirects all later calls through this
 * class.
 */
using System;

using Agilent.BRARENIA.SPT.Tools;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
  //========================================================================
  /// <summary>
  /// Responsible for management of the licensing parameters that will be stored in 
  /// the registry.  This class is designed to eliminate direct use of the 
  /// Microsoft.Win32.Registry class.  Access it through GetInstance() or
  /// CagHKLMRegistryMgr.instance.
  /// </summary>
  //=======================================================================
  public sealed class CagHKLMRegistryMgr
  {
    //======================================================================
    // Singleton
    //======================================================================
    private CagHKLMRegistryMgr()
    {
    }

    //======================================================================
    public static CagHKLMRegistryMgr GetInstance()
    {
      // Returns the object held in the instance field; the private constructor keeps other
      // instances from being created.
      return instance;
    }

    //======================================================================
    // Member Data.
    //======================================================================
    public static readonly CagHKLMRegistryMgr instance = new CagHKLMRegistryMgr();
    /// <summary>
    /// A separate static from the one in CagHKCURegistryMgr, so each hive's root is set on its own;
    /// being public, it and the property share one process-wide value.
    /// </summary>
    public static String m_RootRegistryKey      = "";

    #region Public methods for access to read/write to HKEY_LOCAL_MACHINE
    //======================================================================
    // Get/Set RootRegistryKey
    //======================================================================
    public String RootRegistryKey
    {
      get 
      {
        return m_RootRegistryKey;
      }

      set
      {
        // A change here affects every later call through this class, from any caller.
        m_RootRegistryKey = value;
      }
    }

    //======================================================================
    // Storage Methods.
    //======================================================================
    public void    WriteToRegistry(String KeyName, String KeyValue)     
    { 
      // The root alone is the key path, and KeyName names the value inside it.
      CagRegistryUtil.WriteToRegistry    (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey, KeyName, KeyValue);
    }

    //======================================================================
    public void    WriteToRegistry(String SubKey, String KeyName, String KeyValue)     
    { 
      // SubKey is appended with no separator, so a root "Software\A" and SubKey "\B" give
      // "Software\A\B", but "B" gives "Software\AB".
      CagRegistryUtil.WriteToRegistry    (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey, KeyName, KeyValue);
    }

    //======================================================================
    public String  ReadFromRegistry (String KeyName, String DefaultValue)
    {
      // DefaultValue is passed to CagRegistryUtil with the path; each read overload follows the
      // same root or root-plus-SubKey pattern as the writes.
      return CagRegistryUtil.ReadFromRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey, KeyName, DefaultValue);
    }

    //======================================================================
    public String  ReadFromRegistry (String SubKey, String KeyName, String DefaultValue)
    {
      return CagRegistryUtil.ReadFromRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey, KeyName, DefaultValue);
    }

    //======================================================================
    public void    WriteIntToRegistry(String KeyName, Int32 KeyValue)      
    { 
      // Int32 values go to the int-specific helper in CagRegistryUtil instead of the string one.
      CagRegistryUtil.WriteIntToRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey, KeyName, KeyValue);
    }

    //======================================================================
    public void    WriteIntToRegistry(String SubKey, String KeyName, Int32 KeyValue)      
    { 
      CagRegistryUtil.WriteIntToRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey, KeyName, KeyValue);
    }

    //======================================================================
    public Int32   ReadIntFromRegistry(String KeyName, Int32 DefaultValue)
    {
      return CagRegistryUtil.ReadIntFromRegistry(Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey, KeyName, DefaultValue);
    }

    //======================================================================
    public Int32   ReadIntFromRegistry (String SubKey, String KeyName, Int32 DefaultValue)
    {
      return CagRegistryUtil.ReadIntFromRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey, KeyName, DefaultValue);
    }

    //======================================================================
    public void WriteObjectToRegistry(String KeyName, Object KeyValue)     
    { 
      // The object is handed on as given, and the object read overloads return whatever
      // CagRegistryUtil yields.
      CagRegistryUtil.WriteObjectToRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey, KeyName, KeyValue);
    }

    //======================================================================
    public void WriteObjectToRegistry (String SubKey, String KeyName, Object KeyValue)     
    { 
      CagRegistryUtil.WriteObjectToRegistry(Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey, KeyName, KeyValue);
    }

    //======================================================================
    public Object  ReadObjectFromRegistry (String KeyName)
    {
      return CagRegistryUtil.ReadObjectFromRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey, KeyName);
    }

    //======================================================================
    public Object  ReadObjectFromRegistry (String SubKey, String KeyName)
    {
      return CagRegistryUtil.ReadObjectFromRegistry (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey, KeyName);
    }

    //======================================================================
    public String[] GetValueNames()
    {
      // Lists value names directly under the root key; the SubKey overload appends SubKey to the
      // root in the same way.
      return CagRegistryUtil.GetValueNames (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey);
    }

    //======================================================================
    public String[] GetValueNames(String SubKey)
    {
      return CagRegistryUtil.GetValueNames (Microsoft.Win32.Registry.LocalMachine , m_RootRegistryKey + SubKey);
    }
    #endregion
  }
} //end namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
