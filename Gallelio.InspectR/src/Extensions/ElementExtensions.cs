using Xamarin.Forms;

namespace Gallelio.InspectR.Extensions {
    public static class ElementExtensions {
        /// <summary>
        /// Walks up the Parent chain to the nearest ancestor of type T.
        /// </summary>
        public static bool HasParent<T>(this Element element, out T parent) where T : Element {
            for (Element current = element?.Parent; current != null; current = current.Parent) {
                if (current is T found) {
                    parent = found;
                    return true;
                }
            }
            parent = null;
            return false;
        }
    }
}
