/// <summary>
/// Stores a single struct value together with a revision counter. Every assignment to Value
/// increments the revision, even when the new value is the same. CheckOut returns a new
/// Revisionable that starts from the current value and revision.
/// </summary>
public class Repository<T> where T : struct
{
    public Repository(T a_InitialValue)
    {
        m_Value = a_InitialValue;
        m_Revision = 0;
    }

    public T Value
    {
        get
        {
            return m_Value;
        }
        set
        {
            ChangeValue(value);
        }
    }

    public int Revision
    {
        get
        {
            return m_Revision;
        }
    }

    public Revisionable<T> CheckOut()
    {
        return new Revisionable<T>(this);
    }

    private void ChangeValue(T a_Value)
    {
        m_Value = a_Value;
        m_Revision++;
    }

    private T m_Value;
    private int m_Revision;

}
