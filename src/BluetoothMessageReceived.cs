/*
 * Defines a callback signature that receives one text message as a single string.
 */
using Balloons.Model;

public delegate void BluetoothMessageReceived(string message);
