/*
 * Provides one shared object that forwards reads, writes, value-name listings and deletions for
 * HKEY_CURRENT_USER to CagRegistryUtil. Every call passes Microsoft.Win32.Registry.CurrentUser and
 * a key path built from the static m_RootRegistryKey, used alone or with a SubKey appended. The
 * root is read at each call, so setting RootRegistryKey or the public field redirects every later
 * call made through the class.
 */
using System;

using Agilent.BRARENIA.SPT.Tools;


namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
  //========================================================================
  /// <summary>
  /// Responsible for management of the user settings that will be stored in 
  /// the registry.  This class is designed to eliminate direct use of the 
  /// Microsoft.Win32.Registry class.  Access it through GetInstance() or
  /// CagHKCURegistryMgr.instance.
  /// </summary>
  //=======================================================================
  public sealed class CagHKCURegistryMgr
  {
    //======================================================================
    // Singleton
    //======================================================================
    private CagHKCURegistryMgr()
    {
    }

    //======================================================================
    public static CagHKCURegistryMgr GetInstance()
    {
      // Returns the object held in the instance field; the private constructor keeps other
      // instances from being created.
      return instance;
    }

    //======================================================================
    public static readonly CagHKCURegistryMgr instance = new CagHKCURegistryMgr();
    /// <summary>
    /// Static and public, so the property, the field and all callers share one value for the
    /// process; it is separate from the root field in CagHKLMRegistryMgr.
    /// </summary>
    public static String m_RootRegistryKey      = "";

    #region Public methods for access to read/write to HKEY_CURRENT_USER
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
        // Setting through the instance writes the static field, so every user of the class sees
        // the new root.
        m_RootRegistryKey = value;
      }
    }
    

    //======================================================================
    // Storage Methods.
    //======================================================================
    public void    WriteToRegistry(String KeyName, String KeyValue)     
    { 
      // The root alone is the key path, and KeyName names the value inside it.
      CagRegistryUtil.WriteToRegistry    (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey, KeyName, KeyValue);
    }

    //======================================================================
    public void    WriteToRegistry(String SubKey, String KeyName, String KeyValue)     
    { 
      // SubKey is appended by plain concatenation with no separator added, so the caller supplies
      // it. A root "Software\A" with SubKey "\B" gives "Software\A\B", while "B" would give
      // "Software\AB".
      CagRegistryUtil.WriteToRegistry    (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey, KeyName, KeyValue);
    }

    //======================================================================
    public String  ReadFromRegistry (String KeyName, String DefaultValue)
    {
      // DefaultValue is passed to CagRegistryUtil with the path; each read overload follows the
      // same root or root-plus-SubKey pattern as the writes.
      return CagRegistryUtil.ReadFromRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey, KeyName, DefaultValue);
    }

    //======================================================================
    public String  ReadFromRegistry (String SubKey, String KeyName, String DefaultValue)
    {
      return CagRegistryUtil.ReadFromRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey, KeyName, DefaultValue);
    }

    //======================================================================
    public void    WriteIntToRegistry(String KeyName, Int32 KeyValue)      
    { 
      // Int32 values go to the int-specific helper in CagRegistryUtil instead of the string one.
      CagRegistryUtil.WriteIntToRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey, KeyName, KeyValue);
    }

    //======================================================================
    public void    WriteIntToRegistry(String SubKey, String KeyName, Int32 KeyValue)      
    { 
      CagRegistryUtil.WriteIntToRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey, KeyName, KeyValue);
    }

    //======================================================================
    public Int32   ReadIntFromRegistry(String KeyName, Int32 DefaultValue)
    {
      return CagRegistryUtil.ReadIntFromRegistry(Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey, KeyName, DefaultValue);
    }

    //======================================================================
    public Int32   ReadIntFromRegistry (String SubKey, String KeyName, Int32 DefaultValue)
    {
      return CagRegistryUtil.ReadIntFromRegistry(Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey, KeyName, DefaultValue);
    }

    //======================================================================
    public void WriteObjectToRegistry(String KeyName, Object KeyValue)     
    { 
      // The object is handed on as given, and the object read overloads return whatever
      // CagRegistryUtil yields.
      CagRegistryUtil.WriteObjectToRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey, KeyName, KeyValue);
    }

    //======================================================================
    public void WriteObjectToRegistry (String SubKey, String KeyName, Object KeyValue)     
    { 
      CagRegistryUtil.WriteObjectToRegistry(Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey, KeyName, KeyValue);
    }

    //======================================================================
    public Object  ReadObjectFromRegistry (String KeyName)
    {
      return CagRegistryUtil.ReadObjectFromRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey, KeyName);
    }

    //======================================================================
    public Object  ReadObjectFromRegistry (String SubKey, String KeyName)
    {
      return CagRegistryUtil.ReadObjectFromRegistry (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey, KeyName);
    }

    //======================================================================
    public String[] GetValueNames()
    {
      // Lists value names directly under the root key.
      return CagRegistryUtil.GetValueNames (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey);
    }

    //======================================================================
    public String[] GetValueNames(String SubKey)
    {
      return CagRegistryUtil.GetValueNames (Microsoft.Win32.Registry.CurrentUser , m_RootRegistryKey + SubKey);
    }

    //======================================================================
    public void DeleteFromRegistry(String KeyName)
    {
      // Deletion uses the same two key path forms as the reads and writes.
      CagRegistryUtil.DeleteFromRegistry(Microsoft.Win32.Registry.CurrentUser, m_RootRegistryKey, KeyName);
    }

    //======================================================================
    public void DeleteFromRegistry(String SubKey, String KeyName)
    {
      CagRegistryUtil.DeleteFromRegistry(Microsoft.Win32.Registry.CurrentUser, m_RootRegistryKey + SubKey, KeyName);
    }
    #endregion
  }
} //end namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
