/*
 * Describes a downloadable bundle by name, URL and version, and turns lists of bundles into text
 * and back, one "Name,Url,Version" line per bundle. Parsing a list skips empty lines and logs,
 * then drops, any line that fails, so one bad entry does not stop the rest from loading.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class BundleInfo
{
    private const char bundleSeparator = '\n';
    private const char valueSeparator = ',';

    public string Name;
    public string Url;
    public int Version;

    public BundleInfo ()
    {
    }

    public bool IsDataBundle ()
    {
        // Matches the platform data bundle names or the decimal text of the DataBundle and
        // MapBundle enum values, so either naming form counts as data.
        if ( Name == BundleNames.android_data.ToString () || Name == BundleNames.ios_data.ToString () || Name == ((int)BundleNames.DataBundle).ToString () || Name == ((int)BundleNames.MapBundle).ToString ())
            return true;
        else
            return false;
    }

    /// <summary>
    /// Version is not compared, so two entries differing only in version are equal.
    /// </summary>
    public bool IsEqual ( BundleInfo otherBundle )
    {
        if ( Name == otherBundle.Name && Url == otherBundle.Url )
            return true;
        else
            return false;
    }

    /// <summary>
    /// Example: Name "a", Url "b", Version 3 gives "a,b,3".
    /// </summary>
    public static string SerializeBundelInfo ( BundleInfo bundleInfo )
    {
        StringBuilder stringBuider = new StringBuilder ( 40000 );
        stringBuider.Append ( bundleInfo.Name );
        stringBuider.Append ( valueSeparator );
        stringBuider.Append ( bundleInfo.Url );
        stringBuider.Append ( valueSeparator );
        stringBuider.Append ( bundleInfo.Version );

        return stringBuider.ToString ();
    }

    public static BundleInfo DeserializeBundelInfo ( string bundleInfoString )
    {
        if ( string.IsNullOrEmpty ( bundleInfoString ) == true )
            return null;

        int index = 0;
        // Fewer than three comma-separated fields throws IndexOutOfRangeException, and a
        // non-numeric third field throws from int.Parse; extra fields are ignored.
        string[] values = bundleInfoString.Split ( valueSeparator );
        BundleInfo bundleInfo = new BundleInfo ();
        bundleInfo.Name = values [ index++ ];
        bundleInfo.Url = values [ index++ ];
        bundleInfo.Version = int.Parse ( values [ index++ ] );

        return bundleInfo;
    }

    public static string SerializeBundelInfos ( List<BundleInfo> bundleInfos )
    {
        StringBuilder stringBuider = new StringBuilder ( 40000 );
        foreach ( BundleInfo bundleInfo in bundleInfos )
        {
            stringBuider.Append ( SerializeBundelInfo ( bundleInfo ) );
            // Every entry, the last one included, is followed by a newline.
            stringBuider.Append ( bundleSeparator );
        }

        return stringBuider.ToString ();
    }

    public static List<BundleInfo> DeserializeBundelInfos ( string bundleInfoString )
    {
        List<BundleInfo> bundleInfos = new List<BundleInfo> ();
        // Trim drops the trailing newline that SerializeBundelInfos leaves, so no empty final
        // entry is produced.
        string[] values = bundleInfoString.Trim ().Split ( bundleSeparator );
        for ( int i = 0 ; i < values.Length ; ++i )
        {
            try
            {
                BundleInfo bundleInfo = DeserializeBundelInfo ( values [ i ].Trim () );
                // Blank lines come back as null and are skipped.
                if ( bundleInfo != null )
                    bundleInfos.Add ( bundleInfo );
            }
            catch ( Exception e ) //For catch broken information before it get crash after update.
            {
                StringBuilder stringBuilder = new StringBuilder ();
                stringBuilder.Append ( "Broken line:" );
                stringBuilder.Append ( bundleSeparator );
                stringBuilder.Append ( values [ i ] );
                stringBuilder.Append ( "Broken content:" );
                stringBuilder.Append ( bundleSeparator );
                stringBuilder.Append ( bundleInfoString );
                stringBuilder.Append ( "Exception:" );
                stringBuilder.Append ( bundleSeparator );
                stringBuilder.Append ( e.ToString () );
                // The log carries the failing line, the whole input and the exception.
                GameManager.Instance.SendCustomLog ( stringBuilder.ToString (), "BUNDLE INFO FAIL" );
            }
        }

        return bundleInfos;
    }
}
