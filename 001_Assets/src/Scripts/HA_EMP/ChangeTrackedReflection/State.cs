namespace ChangeTracked
{
    // Change state of a tracked object: new, changed since creation, or saved (then frozen).
    public enum State { Unchanged, IsChanged, Saved }
}
