using UnityEngine;

namespace WDE
{
    /// <summary>
    /// A drama's root object; what the drama creates is placed under its transform.
    /// </summary>
    public class WDrama : MonoBehaviour
    {
        public string identity;

        /// <summary>
        /// Destroys every child object of the drama. Object.Destroy takes effect at the end of the frame.
        /// </summary>
        public void ReleaseResource()
        {
            for (int i = transform.childCount - 1; i >= 0; --i)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
