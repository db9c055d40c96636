/*
 * Works out a product's price excluding tax, price including tax, gross profit amount and gross
 * profit percentage from any one of those values plus cost and tax rate. Each static method fills
 * a CalculationType. Gross profit percentage is measured against the price excluding tax, and tax
 * is added as excl × (1 + rate / 100) only when the product is taxable. If any exception occurs,
 * such as a divide by zero, the four price and GP fields fall back to zero. mCostPrice is never
 * set by these methods.
 */
namespace BelraBex
{
    public class ProductCalculationType
    {
        public struct CalculationType
        {
            public decimal mPriceIncl;
            public decimal mPriceExcl;
            public decimal mGpPercentage;
            public decimal mGpAmount;
            public decimal mCostPrice;
        }

        /// <summary>
        /// Example: GP 25, cost 75, tax 15, taxable gives excl 100, incl 115 and GP% 25. If cost
        /// plus GP is zero, the percentage division throws and every field becomes zero.
        /// </summary>
        public static CalculationType CalculateAmountsFromGpAmount(decimal pGpAmount, decimal pCostPrice, decimal pTaxPercentage, bool pIsTaxable)
        {
            CalculationType lCalcType = new CalculationType();
            try
            {
                lCalcType.mGpAmount = pGpAmount;
                lCalcType.mPriceExcl = pCostPrice + pGpAmount;

                if (pIsTaxable)
                {
                    lCalcType.mPriceIncl = lCalcType.mPriceExcl * (1 + (pTaxPercentage / 100));
                }
                else
                {
                    lCalcType.mPriceIncl = lCalcType.mPriceExcl;
                }
                lCalcType.mGpPercentage = pGpAmount / lCalcType.mPriceExcl * 100;
            }
            catch
            {
                lCalcType.mGpAmount = 0;
                lCalcType.mGpPercentage = 0;
                lCalcType.mPriceExcl = 0;
                lCalcType.mPriceIncl = 0;
            }
            return lCalcType;
        }

        /// <summary>
        /// Example: excl 200, cost 150, tax 15, taxable gives incl 230, GP 50 and GP% 25. An excl
        /// price of zero throws at the percentage step and zeroes the result.
        /// </summary>
        public static CalculationType CalculateAmountsFromPriceExcl(decimal pPriceExcl, decimal pCostPrice, decimal pTaxPercentage, bool pIsTaxable)
        {
            CalculationType lCalcType = new CalculationType();
            try
            {
                lCalcType.mPriceExcl = pPriceExcl;

                if (pIsTaxable)
                {
                    lCalcType.mPriceIncl = lCalcType.mPriceExcl * (1 + (pTaxPercentage / 100));
                }
                else
                {
                    lCalcType.mPriceIncl = lCalcType.mPriceExcl;
                }
                lCalcType.mGpAmount = lCalcType.mPriceExcl - pCostPrice;
                lCalcType.mGpPercentage = lCalcType.mGpAmount / lCalcType.mPriceExcl * 100;
            }
            catch
            {
                lCalcType.mGpAmount = 0;
                lCalcType.mGpPercentage = 0;
                lCalcType.mPriceExcl = 0;
                lCalcType.mPriceIncl = 0;
            }
            return lCalcType;

        }

        /// <summary>
        /// Example: incl 115, cost 75, tax 15, taxable gives excl 100, GP 25 and GP% 25. An incl
        /// price of zero makes excl zero, the division throws and all fields become zero.
        /// </summary>
        public static CalculationType CalculateAmountsFromPriceIncl(decimal pPriceIncl, decimal pCostPrice, decimal pTaxPercentage, bool pIsTaxable)
        {
            CalculationType lCalcType = new CalculationType();

            try
            {
                lCalcType.mPriceIncl = pPriceIncl;

                // A zero or negative cost is replaced with 0.0001, so the GP amount comes out just
                // below the excl price instead of equal to it.
                if (pCostPrice <= 0)
                {
                    pCostPrice = (decimal)0.0001;
                }

                if (pIsTaxable)
                {
                    lCalcType.mPriceExcl = pPriceIncl / (1 + (pTaxPercentage / 100));
                }
                else
                {
                    lCalcType.mPriceExcl = lCalcType.mPriceIncl;
                }
                lCalcType.mGpAmount = lCalcType.mPriceExcl - pCostPrice;
                lCalcType.mGpPercentage = lCalcType.mGpAmount / lCalcType.mPriceExcl * 100;
            }
            catch
            {
                lCalcType.mGpAmount = 0;
                lCalcType.mGpPercentage = 0;
                lCalcType.mPriceExcl = 0;
                lCalcType.mPriceIncl = 0;
            }
            return lCalcType;
        }

        public static CalculationType CalculateAmountsFromGpPercent(decimal pGpPercent, decimal pCostPrice, decimal pTaxPercentage, bool pIsTaxable)
        {
            CalculationType lCalcType = new CalculationType();
            // Capping the percentage at 99.9999 keeps (100 - pGpPercent) positive, because 100
            // would divide by zero. Example: cost 75 at 25% gives excl 75 / 75 × 100 = 100 and GP
            // 25.
            if (pGpPercent >= 100)
            {
                pGpPercent = 99.9999m;
            }
            if (pCostPrice <= 0)
            {
                pCostPrice = (decimal)0.0001;
            }

            try
            {
                lCalcType.mPriceExcl = pCostPrice / (100 - pGpPercent) * 100;
                if (pIsTaxable)
                {
                    lCalcType.mPriceIncl = lCalcType.mPriceExcl * (1 + (pTaxPercentage / 100));
                }
                else
                {
                    lCalcType.mPriceIncl = lCalcType.mPriceExcl;
                }

                lCalcType.mGpAmount = lCalcType.mPriceExcl - pCostPrice;
                // Stores the input percentage after capping rather than recalculating it, so the
                // caller gets back the GP% it asked for.
                lCalcType.mGpPercentage = pGpPercent;
            }
            catch
            {
                lCalcType.mGpAmount = 0;
                lCalcType.mGpPercentage = 0;
                lCalcType.mPriceIncl = 0;
                lCalcType.mPriceExcl = 0;
            }
            return lCalcType;

        }
    }
}
