/*
 * Defines a callback signature that receives one discovered Bluetooth LE device.
 */
using Plugin.BLE.Abstractions.Contracts;

public delegate void BluetoothDeviceDiscovered(IDevice device);
