/*
 * Keeps an array of integers in memory and mirrors it to a comma-separated "CustomColors" value
 * under "Application" in CagIsolatedStorageMgr. Reading the CustomColors property reloads the
 * array from storage before returning it, and assigning the property saves it straight back. Copy,
 * the copy constructor, both ShallowAssignment overloads and PolymorphicClone duplicate the array
 * element by element. Models linked through those paths therefore never share one array.
 */
using System;
using Agilent.BRARENIA.SPT.Tools;

using System.Text.RegularExpressions;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{

  //======================================================================
  /// <summary>
  /// The CagCustomColorModel.
  /// </summary>
  //======================================================================
  public class CagCustomColorModel : CagModelBase
  {
    //======================================================================
    /// A class to store all the custom colors for SPiSuite
    //======================================================================
    private int[] m_customColors = new int[0];

    //======================================================================
    private CagCustomColorModel()
    {
    }
    //======================================================================
    public CagCustomColorModel(string strInternalModelName) : base(strInternalModelName)
    {
    }

    //======================================================================
    /// Copy constructor
    //======================================================================
    public CagCustomColorModel(CagCustomColorModel rhs) : base(rhs)
    {
      // After base(rhs) runs, Copy gives this instance its own copy of the colour array held by
      // rhs.
      Copy(rhs);
    }

    //======================================================================
    /// Copy function that assigns data from rhs
    //======================================================================
    public void Copy(CagCustomColorModel rhs)
    {
      // A fresh array sized to match rhs is allocated, so later element changes in either model do
      // not show in the other; an empty source gives an empty array.
      m_customColors = new int[rhs.m_customColors.Length];
      Array.Copy(rhs.m_customColors, 0, m_customColors, 0, m_customColors.Length);
    }

    //======================================================================
    /// Shallow Assignment
    //======================================================================
    public void ShallowAssignment(CagCustomColorModel lhs, CagCustomColorModel rhs)
    {
      // Self-assignment is skipped; otherwise the colour array is copied before the base part is
      // assigned.
      if (lhs != rhs)
      {
        lhs.Copy(rhs);
        base.ShallowAssignment(lhs, rhs);
      }
    }

    //======================================================================
    /// ShallowAssignment as a virtual function
    //======================================================================
    public override void ShallowAssignment(CagModelBase lhs, CagModelBase rhs)
    {
      // These casts throw InvalidCastException if either argument is not a CagCustomColorModel.
      CagCustomColorModel lhsCagCustomColorModel = (CagCustomColorModel)lhs;
      CagCustomColorModel rhsCagCustomColorModel = (CagCustomColorModel)rhs;

      if (lhsCagCustomColorModel != rhsCagCustomColorModel)
      {
        lhsCagCustomColorModel.Copy(rhsCagCustomColorModel);
        base.ShallowAssignment(lhsCagCustomColorModel, rhsCagCustomColorModel);
      }
    }

    //======================================================================
    /// Polymorphic clone
    ///
    /// Copy only the base class data and metadata if the Copy flag is false.
    /// Copy both base class data, metadata, and model specific data and
    /// metadata if the copy flag is true.
    //======================================================================
    public override CagModelBase PolymorphicClone(bool bCopyModelData)
    {
      // true gives a full copy through the copy constructor; false gives a model with only the
      // internal name and an empty colour array.
      if (bCopyModelData == true)
        return new CagCustomColorModel(this);
      else
        return new CagCustomColorModel(m_strInternalModelName);
    }

    //========================================================================
    // Gets the custom color list from Isolated Storage, if it is not there
    // then false is returned
    //========================================================================
    public bool ReadFromIsolatedStorage()
    {
      CagIsolatedStorageMgr ism = CagIsolatedStorageMgr.GetInstance();
      String strCustomColors = ism.GetValueEx("Application", "CustomColors", "");
      // An empty result leaves m_customColors as it was and returns false.
      if (strCustomColors != "")
      {
        // Each comma-separated piece becomes one element, e.g. "255,65280" gives {255, 65280}.
        // int.Parse throws FormatException on a piece that is not an integer, including an empty
        // piece from a trailing comma. The array is replaced before parsing, so such a throw
        // leaves it partly filled with zeros.
        String[] strRGBArry = Regex.Split(strCustomColors, ",");
        m_customColors = new int[strRGBArry.Length];
        for (int i = 0; i < strRGBArry.Length; i++)
          m_customColors[i] = int.Parse(strRGBArry[i]);
        return true;
      }
      return false;
    }

    //========================================================================
    public override void SaveToIsolatedStorage()
    {
      // Writes the format ReadFromIsolatedStorage parses: each int through ToString, joined with
      // commas, e.g. {255, 65280} becomes "255,65280"; an empty array is saved as "", which the
      // reader treats as nothing stored.
      CagIsolatedStorageMgr ism = CagIsolatedStorageMgr.GetInstance();

      String[] strCustomColorsArray = new String[m_customColors.Length];
      for (int i = 0; i < strCustomColorsArray.Length; i++)
        strCustomColorsArray[i] = m_customColors[i].ToString();

      ism.SetValueEx("Application", "CustomColors", String.Join(",", strCustomColorsArray));
    }

    //======================================================================
    // public Properties
    //======================================================================
    //========================================================================
    /// <summary>
    /// custom colors for current instance of SPISuite
    /// </summary>
    //========================================================================
    public int[] CustomColors
    {
      get
      {
        // Every read reloads from storage first, so a value saved by another instance is picked
        // up; if nothing is stored, the in-memory array is returned as is. The array itself is
        // returned, so editing its elements changes this model without saving.
        ReadFromIsolatedStorage();
        return m_customColors;
      }
      set
      {
        // The caller's array is kept by reference, not copied, and saved at once; value must not
        // be null, since saving reads its Length.
        m_customColors = value;
        SaveToIsolatedStorage();
      }
    }

    //=========================================================================
    // Display the information about the object
    //=========================================================================
    public override void DisplayInformation()
    {
      base.DisplayInformation();
    }
  }
} //end namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
