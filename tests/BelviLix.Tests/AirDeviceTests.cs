using System.Collections.Generic;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using Xunit;

namespace BelviLix.Tests
{
    public class AirDeviceTests
    {
        private static AirDevice NewAirDevice(string geometryParams) => new AirDevice
        {
            Variants = new List<AirDeviceVariant>
            {
                new AirDeviceVariant { Selected = "0", ID = "V1", UserCode = "A1", GeometryModelParams = "CL=10;" },
                new AirDeviceVariant
                {
                    Selected = "1", ID = "V2", UserCode = "A2", GeometryModelParams = geometryParams,
                    ProductCodes = new List<ProductCode> { new ProductCode { Area = "SE", Value = "AD-SE" }, new ProductCode { Area = "ALL", Value = "AD-ALL" } }
                }
            }
        };

        [Fact]
        public void SelectedVariantGivesItsCodesAndCollarLength()
        {
            var device = NewAirDevice("D=125;CL=50;CA=0");
            Assert.Equal(1, device.GetSelectedVariantIndex());
            Assert.Equal("A2", device.GetSelectedVariantUserCode());
            Assert.Equal(1, device.GetSelectedVariantProductCodeAllIndex());
            Assert.Equal("AD-ALL", device.GetSelectedVariantProductCodeAll());
            Assert.Equal(50u, device.GetCollarLengthFromQmodelParams());
        }

        [Fact]
        public void CollarLengthIsZeroWhenMissingOrMalformed()
        {
            Assert.Equal(0u, NewAirDevice("D=125;CL=x;").GetCollarLengthFromQmodelParams());
            Assert.Equal(0u, NewAirDevice("D=125").GetCollarLengthFromQmodelParams());
            Assert.Equal(0u, NewAirDevice("D=125;CA=0;").GetCollarLengthFromQmodelParams());
        }

        [Fact]
        public void RandomUserCodeKeepsFiveCharactersOfTheBase()
        {
            var code = new AirDevice().CreateRandomUserCode("Diffuser");
            Assert.StartsWith("Diffu", code);
            Assert.Equal(10, code.Length);
        }
    }
}
