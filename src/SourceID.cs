using System;

namespace Agilent.BRARENIA.SPT.SerialProtocolSuite.Communication
{
  /// <summary>
  /// Custom data class that helps in identifying a specific packet or symbol for the purposes of clearing markers.
  /// </summary>
  public class SourceID
  {
    private int m_packetNumber;
    private int m_parentPacketNumber;
    private int m_sourceHandle;
    private int m_transactionLevel;

    /// <summary>
    /// Constructor
    /// </summary>
    public SourceID(int packetNumber, int parentPacketNumber, int sourceHandle, int transactionLevel)
    {
      m_packetNumber = packetNumber;
      m_parentPacketNumber = parentPacketNumber;
      m_sourceHandle = sourceHandle;
      m_transactionLevel = transactionLevel;
    }

    /// <summary>
    /// ToString
    /// </summary>
    public override string ToString()
    {
      return "SourceID - PacketNumber = " + m_packetNumber + ", parentPacketNumber=" +
        m_parentPacketNumber + ", sourceHandle=" + m_sourceHandle + ", transactionLevel=" + m_transactionLevel;
    }

    /// <summary>
    /// Packet Number Property
    /// </summary>
    public int PacketNumber
    {
      get
      {
        return m_packetNumber;
      }
      set
      {
        m_packetNumber = value;
      }
    }

    /// <summary>
    /// Parent Packet Number Property
    /// </summary>
    public int ParentPacketNumber
    {
      get
      {
        return m_parentPacketNumber;
      }
      set
      {
        m_parentPacketNumber = value;
      }
    }

    /// <summary>
    /// Source Handle Property
    /// </summary>
    public int SourceHandle
    {
      get
      {
        return m_sourceHandle;
      }
      set
      {
        m_sourceHandle = value;
      }
    }

    /// <summary>
    /// Transaction Level Property
    /// </summary>
    public int TransactionLevel
    {
      get
      {
        return m_transactionLevel;
      }
      set
      {
        m_transactionLevel = value;
      }
    }

    /// <summary>
    /// Equal
    /// </summary>
    public override bool Equals(object obj)
    {
      // A null argument fails the 'is' test, so it returns false here.
      if (!(obj is SourceID))
      {
        return false;
      }
      SourceID keyToCompare = (SourceID)obj;

      // All four fields must match. Keep this list in step with operator == and GetHashCode.
      if (keyToCompare.PacketNumber == m_packetNumber &&
        keyToCompare.ParentPacketNumber == m_parentPacketNumber &&
        keyToCompare.SourceHandle == m_sourceHandle &&
        keyToCompare.TransactionLevel == m_transactionLevel)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Compare Overloaded Operator
    /// </summary>
    public static bool operator ==(SourceID a, SourceID b)
    {
      //if we are pointing to the same object, or they are both null, return true
      if (Object.ReferenceEquals(a, b))
      {
        return true;
      }

      //if either are null, return false
      if (((object)(a)) == null || ((object)(b)) == null)
      {
        return false;
      }

      //do the work of an equals check
      if ((a != null) & (b != null))
      {
        if (a.PacketNumber == b.PacketNumber &&
            a.ParentPacketNumber == b.ParentPacketNumber &&
            a.SourceHandle == b.SourceHandle &&
            a.TransactionLevel == b.TransactionLevel)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Not Operator Overload
    /// </summary>
    public static bool operator !=(SourceID a, SourceID b)
    {
      // Defined through == so the two operators always agree.
      return !(a == b);
    }

    /// <summary>
    /// GetHashCode
    /// </summary>
    public override int GetHashCode()
    {
      // Equal instances always hash alike, because int.GetHashCode returns the value itself and
      // XOR ignores order. Fields that swap values collide: (1, 2, 0, 0) and (2, 1, 0, 0) both
      // give 3. Changing a property of an instance already used as a hash key changes its hash, so
      // it may no longer be found.
      return m_packetNumber.GetHashCode() ^ m_parentPacketNumber.GetHashCode() ^ m_sourceHandle.GetHashCode() ^ m_transactionLevel.GetHashCode();
    }

  }
}
