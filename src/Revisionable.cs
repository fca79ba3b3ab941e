/// <summary>
/// A local working copy of a Repository value. It remembers the revision it last read or wrote.
/// Setting Value changes only the local copy until Submit, which writes it to the repository, bumps
/// the repository revision, and adopts the new revision. IsRevisionSynced compares the stored
/// revision with the repository's, so it becomes false as soon as any other copy submits. For
/// example, with two copies at revision 0, if one submits, the repository goes to revision 1, and
/// the other copy stays unsynced until SyncToLatestRevision reloads the value. Clone checks out a
/// fresh copy from the repository, so it takes the repository's value, not unsubmitted local edits.
/// </summary>
public class Revisionable<T> where T : struct
{
    public Revisionable(Repository<T> a_Repository)
    {
        m_Repository = a_Repository;
        m_LocalValue = a_Repository.Value;
        m_LocalRevision = a_Repository.Revision;
        m_Modified = false;
    }

    private Revisionable(Repository<T> a_Repository, T a_Value, int a_Revision)
    {
        m_Repository = a_Repository;
        m_LocalValue = a_Value;
        m_LocalRevision = a_Revision;
        m_Modified = false;
    }

    public T Value
    {
        get
        {
            return m_LocalValue;
        }
        set
        {
            m_LocalValue = value;
            m_Modified = true;
        }
    }

    public T RepositoryValue
    {
        get
        {
            return m_Repository.Value;
        }
    }

    private bool Modified
    {
        get
        {
            return m_Modified;
        }
    }

    public static Revisionable<T> CreateInitial(T a_InitialValue)
    {
        Repository<T> repository = new Repository<T>(a_InitialValue);
        return repository.CheckOut();
    }

    public Revisionable<T> Clone()
    {
        return m_Repository.CheckOut();
    }

    public void Submit()
    {
        m_Repository.Value = m_LocalValue;
        m_LocalRevision = m_Repository.Revision;
        m_Modified = false;
    }

    public void SubmitValue(T a_Value)
    {
        Value = a_Value;
        Submit();
    }

    public bool IsRevisionSynced()
    {
        return m_LocalRevision == m_Repository.Revision;
    }

    public void SyncToLatestRevision()
    {
        m_LocalValue = m_Repository.Value;
        m_LocalRevision = m_Repository.Revision;
        m_Modified = false;
    }

    private string StateString()
    {
        return string.Format("LocalValue: {0}, LocalRevision: {1}, RepositoryValue: {2}, RepositoryRevision: {3}", m_LocalValue.ToString(), m_LocalRevision, m_Repository.Value.ToString(), m_Repository.Revision);
    }

    private T m_LocalValue;
    private int m_LocalRevision;
    private bool m_Modified;
    private Repository<T> m_Repository;
}
