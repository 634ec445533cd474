// Stand-in for UniRx.StringReactiveProperty: a ReactiveProperty<string> that the inspector can show.
using System;

namespace UniRx
{
    [Serializable]
    public class StringReactiveProperty : ReactiveProperty<string>
    {
        public StringReactiveProperty() { }
        public StringReactiveProperty(string initialValue) : base(initialValue) { }
    }
}
