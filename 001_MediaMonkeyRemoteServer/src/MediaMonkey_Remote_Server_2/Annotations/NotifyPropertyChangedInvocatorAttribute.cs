using System;

namespace MediaMonkey_Remote_Server_2.Annotations
{
    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its string parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute(string parameterName = null)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
