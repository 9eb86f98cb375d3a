// Stand-in for the Ricimi UI pack's Popup: Open shows it (animator "Open"), Close plays "Close" and hides it at once.
using UnityEngine;

namespace Ricimi
{
    public class Popup : MonoBehaviour
    {
        public void Open()
        {
            gameObject.SetActive(true);
            var animator = GetComponent<Animator>();
            if (animator != null) animator.Play("Open");
        }

        public void Close()
        {
            var animator = GetComponent<Animator>();
            if (animator != null) animator.Play("Close");
            gameObject.SetActive(false);
        }
    }
}
