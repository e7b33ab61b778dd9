using UnityEngine;

public class AwakeNotifier : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        GameEvents.NotifySceneAwoken();
    }
}
