/*
 * Lists the kinds of attribute values, numbered from 1. Each member carries a lowercase
 * Description text.
 */
namespace selbeVio.eSign.Models
{
    public enum AttributeDataType
    {
        [System.ComponentModel.Description("string")]
        StringType = 1,
        [System.ComponentModel.Description("numeric")]
        NumericType = 2,
        [System.ComponentModel.Description("currency")]
        CurrencyType = 3,
        [System.ComponentModel.Description("datetime")]
        DateTimeType = 4
    }
}
