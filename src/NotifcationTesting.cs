/*
 * Ten seconds after starting, queues a test notification set to appear ten seconds later.
 */
using UnityEngine;

public class NotifcationTesting : MonoBehaviour {

    private void Start() {
        StartCoroutine(DelaySend());
    }

    System.Collections.IEnumerator DelaySend() {
        yield return new WaitForSeconds(10.0f);
        Notifications.Send(10.0f, "Hi there Assembly!", "This is the message body");
    }
}
