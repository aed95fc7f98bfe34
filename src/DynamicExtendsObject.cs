/*
 * Exposes the keys of a caller-supplied dictionary as dynamic members that can be read and
 * overwritten but never added.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace ObbeNia
{
  public class DynamicExtendsObject : DynamicObject
    {
        private readonly Dictionary<string, object> _properties;
        public DynamicExtendsObject(Dictionary<string, object> properties)
        {
            // Keeps the caller's dictionary itself, not a copy, so changes on either side are seen
            // by both.
            _properties = properties;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _properties.Keys;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (_properties.ContainsKey(binder.Name))
            {
                result = _properties[binder.Name];
                return true;
            }

            // Returning false makes the dynamic member read fail at run time instead of yielding
            // null.
            result = null;
            return false;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            if (_properties.ContainsKey(binder.Name))
            {
                _properties[binder.Name] = value;
                return true;
            }

            // An unknown name is refused, so a dynamic assignment can't add a key.
            return false;
        }
    }
}
