/*
 * Checks that a ModelBase subclass whose setter calls NotifyPropertyChanged with no argument
 * raises PropertyChanged once, carrying that setter's own property name.
 */
using System.Collections.Generic;
using NormeVex.ViewModel;
using Xunit;

namespace SuperTicker.Tests.NormeVex
{
    public class ModelBaseTests
    {
        private class Sample : ModelBase
        {
            private string _name;
            public string Name
            {
                get { return _name; }
                // No name is passed here, so the event's PropertyName must come from the calling
                // member.
                set { _name = value; NotifyPropertyChanged(); }
            }
        }

        [Fact]
        public void NotifyPropertyChangedWithNoArgumentNamesTheCallingProperty()
        {
            var model = new Sample();
            var names = new List<string>();
            model.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            model.Name = "x";
            Assert.Equal(new[] { "Name" }, names);
        }
    }
}
