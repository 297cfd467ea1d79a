// Stands in for ELAN (Easy Local Android Notifications)'s ELANNotification. Nothing reaches a
// device: send() keeps the notification in ELANNotification.Scheduled (a later one with the same ID
// replaces it, as on the device) and reports it.
using System.Collections.Generic;
using UnityEngine;

public class ELANNotification
{
    public static List<ELANNotification> Scheduled = new List<ELANNotification>();

    public string title;
    public string message;
    public long delay;
    public long repetition;
    public int ID;

    public void send()
    {
        Scheduled.RemoveAll(n => n.ID == ID);
        Scheduled.Add(this);
        Engine.Report("Notification " + ID + " scheduled in " + delay + " s, every " + repetition + " s: " + title + ": " + message);
    }
}
