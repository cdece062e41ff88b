/*
 * Describes one field by a level number, upper and lower bit masks, a display string and a name,
 * and combines the masks of many fields. Subclasses supply CreateObj, which Clone uses to build a
 * fresh instance before Copy fills it in.
 */
namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
    public abstract class FieldMetaInfo
    {
        public int TransLevel { get { return transLevel; } }
        protected int transLevel = 0;

        public int FieldMask_Upper { get { return fieldMask_Upper; } }
        protected int fieldMask_Upper = 0;

        public int FieldMask_Lower { get { return fieldMask_Lower; } }
        protected int fieldMask_Lower = 0;

        public string DisplayString { get { return displayString; } }
        protected string displayString = "";

        public string FieldName {get {return fieldName; }}
        protected string fieldName = "";

        public FieldMetaInfo(int transLevel)
        {
            this.transLevel = transLevel;
        }

        public virtual FieldMetaInfo Clone()
        {
           // CreateObj must return a new instance of the subclass. Copy then sets the masks,
           // display string and name, so the clone's TransLevel is whatever CreateObj's
           // constructor gave it.
           FieldMetaInfo copyTo = CreateObj();
           copyTo.Copy(this);
           return copyTo;
        }
        public abstract FieldMetaInfo CreateObj();

        /// <summary>
        /// ORs the chosen mask of every entry, and a null or empty list gives 0; for example, masks
        /// 0x1 and 0x4 give 0x5. Each entry is cast to FieldMetaInfo, so any other element type
        /// throws InvalidCastException.
        /// </summary>
        private static int GetCombinedTransField(System.Collections.ArrayList fieldInfoList,
            bool upper)
        {
            int result = 0;
            if(fieldInfoList != null)
            {
                foreach(FieldMetaInfo info in fieldInfoList)
                {
                    if(upper)
                    {
                        result |= info.FieldMask_Upper;
                    }
                    else
                    {
                        result |= info.FieldMask_Lower;
                    }
                }
            }            
            return result;
        }

        protected void Copy(FieldMetaInfo copyFrom)
        {
            fieldMask_Lower = copyFrom.fieldMask_Lower;
            fieldMask_Upper = copyFrom.fieldMask_Upper;
            displayString = copyFrom.displayString;
            fieldName = copyFrom.fieldName;
        }

        public static int GetCombinedTransFieldUpper(System.Collections.ArrayList fieldInfoList)
        {
            return GetCombinedTransField(fieldInfoList, true);
        }
        public static int GetCombinedTransFieldLower(System.Collections.ArrayList fieldInfoList)
        {
            return GetCombinedTransField(fieldInfoList, false);
        }
    }
}
