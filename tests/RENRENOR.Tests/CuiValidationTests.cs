using RENRENOR.Infrastructure.Fiscal;
using Xunit;

namespace RENRENOR.Tests;

public class CuiValidationTests
{
    [Fact]
    public void A_bad_check_digit_is_refused_and_the_right_one_accepted()
    {
        // Base 123456 has control digit 5 (key 753217532): 1234565 is valid, 1234566 is not.
        Assert.True(CuiValidationService.Validate("RO 1234565").IsValid);
        Assert.False(CuiValidationService.Validate("1234566").IsValid);
    }
}
