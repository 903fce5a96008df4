/*
 * Looks up a group's child field by the member name it is bound to, returning the first child of
 * type T whose Member matches, or null if none does.
 */
using de.welvavia.config_framework;

namespace de.welvavia.config_framework.UI.Extension
{
    public static class GridFieldExtensions
    {
        public static T GetField<T>(this CGridFieldGroup group, string property) where T : CGridFieldBase
        {
            T childItem = null;
            for (int i = 0; i < group.Count; ++i)
            {
                // Children of other types are skipped because the cast yields null. Only direct
                // children are searched, not fields inside nested groups, and the name match is
                // case-sensitive.
                childItem = group.GetItem(i) as T;
                if (childItem != null && childItem.Member == property)
                {
                    return childItem;
                }
            }
            return null;
        }
    }
}
