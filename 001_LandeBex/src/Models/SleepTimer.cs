using System;
using System.ComponentModel;
using LandeBex.Utils;

namespace LandeBex.Models;

public class SleepTimer : INotifyPropertyChanged
{
    private Device parent;

    private bool isActive;

    private double wakeupThresholdDecibels;

    private int sleepTimeInMinutes = 300;

    /// <summary>
    /// Every setter sends the full standby state of active flag, minutes and threshold, so one
    /// change never leaves the device with a partial configuration.
    /// </summary>
    public bool IsActive
    {
        get => isActive;
        set
        {
            isActive = value;
            OnPropertyChanged("IsActive");
            Message m = new(Message.MessageType.setStandbyMode, [isActive], [sleepTimeInMinutes, wakeupThresholdDecibels]);
            parent.sendMessage(m);
        }
    }

    public double WakeupThresholdDecibels
    {
        get => wakeupThresholdDecibels;
        set
        {
            wakeupThresholdDecibels = value;
            OnPropertyChanged("WakeupThresholdDecibels");
            Message m = new(Message.MessageType.setStandbyMode, [isActive], [sleepTimeInMinutes, wakeupThresholdDecibels]);
            parent.sendMessage(m);
        }
    }

    public int SleepTimeInMinutes
    {
        get => sleepTimeInMinutes;
        set
        {
            sleepTimeInMinutes = value;
            OnPropertyChanged("SleepTimeInMinutes");
            Message m = new(Message.MessageType.setStandbyMode, [isActive], [sleepTimeInMinutes, wakeupThresholdDecibels]);
            parent.sendMessage(m);
        }
    }

    /// <summary>
    /// The constructor sets the fields directly, so nothing is sent to the device while it is being
    /// built.
    /// </summary>
    public SleepTimer(Device device, bool isActive, double wakeupThresholdDecibels, int sleepTimeInMinutes)
    {
        parent = device;
        this.isActive = isActive;
        this.wakeupThresholdDecibels = wakeupThresholdDecibels;
        this.sleepTimeInMinutes = sleepTimeInMinutes;
    }

    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
