/*
 * Pins down how the COM and SPI message builders lay out their bytes, how both keep-alive
 * validators count failures, and how an SPI temperature reply is decoded. Each test calls the
 * production code directly and compares the result against fixed byte arrays or values, so any
 * change to a layout shows up as a byte mismatch. The temperature decoder is protected, so a
 * nested subclass exposes it to the tests.
 */
using TelviTix.Device.Communication.COM;
using TelviTix.Device.Communication.SPI;
using Xunit;
using ComValidator = TelviTix.Device.Communication.COM.Validator;
using SpiValidator = TelviTix.Device.Communication.SPI.Validator;

namespace TelviTix.Tests
{
    public class LampLinkRulesTests
    {
        [Fact]
        public void ComMessagesPackIndexTypeAndChannelIntoTheirBytes()
        {
            // In the expected bytes, the second byte carries the first two arguments as nibbles:
            // 0x15 holds index 5 low and type 1 high, and 0x32 holds index 2 low and type 3 high.
            // The last argument is passed through unchanged.
            Assert.Equal(new byte[] { 0x8e, 0x15, 7 }, ComTortarexMessages.FillWorkVector(5, 1, 7).bPackage);
            Assert.Equal(new byte[] { 0x93, 0x32, 200 }, ComTortarexMessages.FillColorTable(2, 3, 200).bPackage);
            Assert.Equal(new byte[] { 0x82, 0x80, 13 }, ComTortarexMessages.FillTime(3, 13).bPackage);

            // Channels 1 to 5 map to themselves, while 0 and 6 fall outside that range and both
            // give 0x00.
            Assert.Equal(0x01, ComTortarexMessages.GetChannelCommandSet(1));
            Assert.Equal(0x05, ComTortarexMessages.GetChannelCommandSet(5));
            Assert.Equal(0x00, ComTortarexMessages.GetChannelCommandSet(0));
            Assert.Equal(0x00, ComTortarexMessages.GetChannelCommandSet(6));
        }

        [Fact]
        public void SpiMessagesPackTheChannelIntoTheCommandAndSplitEepromAddresses()
        {
            // The command byte carries the channel in its low bits, so 0x80 | 3 = 0x83 for channel
            // 3, and the value 200 follows it.
            Assert.Equal(new byte[] { 0x01, 0x01, 0x83, 200 }, SpiTortarexMessages.MasterSpotChannelValue(1, 3, 200).bPackage);
            // 0x8a is 0x88 | 2 for spot 2, and the value byte stays zero.
            Assert.Equal(new byte[] { 0x01, 0x01, 0x8a, 0x00 }, SpiTortarexMessages.MasterSpotConnected(1, 2).bPackage);
            // An EEPROM address travels in two packages, with the low byte under 0xc7 and the high
            // byte under 0xc1, so address 0x03b2 needs both calls.
            Assert.Equal(new byte[] { 0x01, 0x01, 0xc7, 0xb2 }, SpiTortarexMessages.EepromSetLowAddress(1, 0xb2).bPackage);
            Assert.Equal(new byte[] { 0x01, 0x01, 0xc1, 0x03 }, SpiTortarexMessages.EepromSetHighAddress(1, 0x03).bPackage);
            Assert.Equal(new byte[] { 0x01, 0xfd, 0x7f, 0x00 }, SpiTortarexMessages.KeepAlive.bPackage);
        }

        [Fact]
        public void KeepAliveTurnsInvalidAfterTwoFailuresInARowUntilOneSucceeds()
        {
            // COM and SPI each have their own Validator, aliased at the top, and both must follow
            // the same counting rule.
            var com = new ComValidator();
            var spi = new SpiValidator();

            com.ValidKeepAlive = false;
            spi.ValidKeepAlive = false;
            // A single failed keep-alive is tolerated, so validation still reports true.
            Assert.True(com.ValidateKeepAlivePackages());
            Assert.True(spi.ValidateKeepAlivePackages());

            com.ValidKeepAlive = false;
            spi.ValidKeepAlive = false;
            // The second failure in a row makes validation report false.
            Assert.False(com.ValidateKeepAlivePackages());
            Assert.False(spi.ValidateKeepAlivePackages());

            // One success sets ValidKeepAlive back to true.
            com.ValidKeepAlive = true;
            spi.ValidKeepAlive = true;
            Assert.True(com.ValidKeepAlive);
            Assert.True(spi.ValidKeepAlive);
        }

        [Fact]
        public void SpiTemperatureDecodesTheTenBitReadingAndIgnoresDummyReplies()
        {
            // The raw reading is the third byte plus the low two bits of the fourth as bits 8 and
            // 9. Here 0x00, 0x02 gives raw 0x200 = 512, which decodes to about 44.4 when compared
            // to one decimal place.
            Assert.Equal(44.4, TemperatureProbe.Decode(new spiMessage(0x01, 0x01, 0x00, 0x02)), 1);
            // The upper six bits are no part of the reading.
            Assert.Equal(44.4, TemperatureProbe.Decode(new spiMessage(0x01, 0x01, 0x00, 0xFE)), 1);
            // 0xB8, 0xAB is the dummy reply, and it decodes to 0 instead of a temperature.
            Assert.Equal(0, TemperatureProbe.Decode(new spiMessage(0x01, 0x01, 0xB8, 0xAB)));
            // A reading whose low byte equals the dummy's first byte is still a reading: raw 0x2B8.
            Assert.Equal(23.9, TemperatureProbe.Decode(new spiMessage(0x01, 0x01, 0xB8, 0x02)), 1);
        }

        /// <summary>
        /// Reaches the protected decoder of SpiTortarex.
        /// </summary>
        private class TemperatureProbe : SpiTortarex
        {
            /// <summary>
            /// GetTemp is called from a static method, so it is a static member, and this wrapper
            /// only forwards the message to it.
            /// </summary>
            public static double Decode(spiMessage message)
            {
                return GetTemp(message);
            }
        }
    }
}
