/*
 * Runs each of the four product price calculations with a 15 % tax rate and checks the incl price,
 * excl price, GP amount and GP percentage, rounded to four places, without using a database. For
 * example, a price excl of 100 on cost 50 gives 115 incl, a GP of 50 and 50 %. A GP amount of 25
 * on cost 50 gives 75 excl, 86.25 incl and 25 / 75 = 33.3333 %. When the product isn't taxable,
 * incl equals excl.
 */
using System;
using System.Linq;
using BelraBex;
using Xunit;

namespace Tests.BelraBex
{
    public class ProductCalculationTypeTests
    {
        // expected: price incl, price excl, GP amount, GP %
        [Theory]
        [InlineData("gpamount", 50, 25, true, 86.25, 75, 25, 33.3333)]
        [InlineData("gpamount", 50, 25, false, 75, 75, 25, 33.3333)]
        [InlineData("gpamount", 0, 0, true, 0, 0, 0, 0)]                          // price 0: guarded
        [InlineData("priceexcl", 50, 100, true, 115, 100, 50, 50)]
        [InlineData("priceexcl", 50, 100, false, 100, 100, 50, 50)]
        [InlineData("priceexcl", 50, 0, true, 0, 0, 0, 0)]                        // price 0: guarded
        [InlineData("priceincl", 50, 115, true, 115, 100, 50, 50)]
        [InlineData("priceincl", 50, 115, false, 115, 115, 65, 56.5217)]
        [InlineData("priceincl", 0, 115, true, 115, 100, 99.9999, 99.9999)]      // cost 0 counts as 0.0001
        [InlineData("priceincl", 50, 0, true, 0, 0, 0, 0)]                        // price 0: guarded
        [InlineData("gppercent", 60, 40, true, 115, 100, 40, 40)]
        [InlineData("gppercent", 60, 40, false, 100, 100, 40, 40)]
        [InlineData("gppercent", 50, 100, true, 57500000, 50000000, 49999950, 99.9999)] // GP 100 % counts as 99.9999 %
        [InlineData("gppercent", 0, 50, false, 0.0002, 0.0002, 0.0001, 50)]        // cost 0 counts as 0.0001
        public void Calculates(string pFrom, double pCost, double pValue, bool pTaxable, double pIncl, double pExcl, double pGpAmount, double pGpPercent)
        {
            // Attributes can't hold decimal constants, so values arrive as double and are cast
            // here.
            decimal cost = (decimal)pCost, value = (decimal)pValue;
            // Any pFrom other than the three names falls through to the GP percentage calculation.
            ProductCalculationType.CalculationType c =
                pFrom == "gpamount" ? ProductCalculationType.CalculateAmountsFromGpAmount(value, cost, 15, pTaxable) :
                pFrom == "priceexcl" ? ProductCalculationType.CalculateAmountsFromPriceExcl(value, cost, 15, pTaxable) :
                pFrom == "priceincl" ? ProductCalculationType.CalculateAmountsFromPriceIncl(value, cost, 15, pTaxable) :
                ProductCalculationType.CalculateAmountsFromGpPercent(value, cost, 15, pTaxable);
            // The results are decimal; rounding to four places before comparing lets 25 / 75 match
            // 33.3333.
            Assert.Equal(new[] { pIncl, pExcl, pGpAmount, pGpPercent },
                new[] { c.mPriceIncl, c.mPriceExcl, c.mGpAmount, c.mGpPercentage }.Select(d => (double)Math.Round(d, 4)));
        }
    }
}
