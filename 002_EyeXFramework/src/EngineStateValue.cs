namespace EyeXFramework
{
    /// <summary>
    /// A value of an engine state; not valid while the engine does not know it.
    /// </summary>
    public class EngineStateValue<T>
    {
        public EngineStateValue()
        {
        }

        public EngineStateValue(T value)
        {
            this.Value = value;
            this.IsValid = true;
        }

        public T Value { get; private set; }

        public bool IsValid { get; private set; }
    }
}
