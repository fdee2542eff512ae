/*
 * Unity component reachable through a static Instance that Awake sets and OnDestroy clears; its
 * public methods forward cancel, schedule and permission requests to LocalNotifications, and Start
 * asks for permission only on a new save.
 */
using UnityEngine;


public class NotificationController : MonoBehaviour {
    public static NotificationController Instance { get; private set; }
    
    public NotificationController() { }


    public string detectAndCancelAllNotification() {
        return LocalNotifications.CancelAll();
    }

    public void setNotification(int second, string title, string desc, string _data = null, int _id = 0) {
        LocalNotifications.Schedule(_id, second, title, desc, _data);
    }

    public void registerNotification() {
        LocalNotifications.RequestPermission();
    }

    public void addListeners() {

    }

    public void removeListeners() {

    }

    void Awake() {
        Instance = this;
    }

    void Start() {
        addListeners();
        // Needs PlayerDataController.Instance assigned before this Start runs; a null instance
        // throws here.
        if (PlayerDataController.Instance.b_newSave) {
            Instance.registerNotification();
        }
    }

    void OnDestroy() {
        removeListeners();
        Instance = null;
    }

    void Update() {
        
    }

    [ContextMenu("Debug")]
    private void d_debug() {
        
    }
}
