/*
 * Checks the Bluetooth layer on a machine without a radio. An address written without separators
 * is split into colon pairs, and text that is no address is refused before any connection is
 * tried. A well-formed address then fails only because no radio is present. Each failure comes
 * back as the code's own result, not as an exception.
 */
using SELDANOR.Bluetooth;
using Xunit;

namespace BRADENO.Tests;

public class BluetoothTests
{
    [Fact]
    public void AddressesAreParsedAndBadTextIsRejectedBeforeConnecting()
    {
        // Twelve hex digits become six pairs joined by colons, in the same order and case.
        Assert.Equal("12:34:56:78:90:AC", new CustomSerialBlutoothLEStream("x").ConvertBluetoothAddress("1234567890AC"));

        using var manager = new BluetoothManager();
        var stream = new BluetoothStream(manager, "no address", BluetoothVariants.Classic);
        Assert.False(stream.OpenCommunication(out var error));
        Assert.Equal(SELDANOR.Bluetooth.Resources.Resources.InvalidBluetoothAddress, error);
        Assert.False(stream.Open);
        Assert.Equal(BluetoothErrorCodes.ConnectFailed, manager.OpenCommunication("no address", "", BluetoothVariants.LE, out var io));
        Assert.Null(io);
        Assert.False(manager.Pair("no address", "1234"));
    }

    [Fact]
    public void OpeningWithoutARadioEndsInTheCodesOwnErrorResult()
    {
        using var manager = new BluetoothManager();
        // The second test rests on the machine having no radio, so it asserts that first.
        Assert.False(manager.IsBluetoothAvailable);

        var stream = new BluetoothStream(manager, "00:11:22:33:44:55", BluetoothVariants.Classic);
        Assert.False(stream.OpenCommunication(out var error));
        Assert.Equal(SELDANOR.Bluetooth.Resources.Resources.NoBluetoothRadio, error);
        Assert.False(stream.Open);

        // The LE path reports a missing device here, unlike the ConnectFailed code that a bad
        // address gets.
        Assert.Equal(BluetoothErrorCodes.DeviceNotFound,
            manager.OpenCommunication("00:11:22:33:44:55", "", BluetoothVariants.LE, out var io));
        Assert.Null(io);
    }
}
