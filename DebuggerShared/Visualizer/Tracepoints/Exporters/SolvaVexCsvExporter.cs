/*
 * Writes a grid export as CSV text in UTF-16 to the base exporter's stream, driven by
 * ExporterBase's callbacks for header and data fields. Three fields carry state between callbacks:
 * whether the next field starts a line, the index of the last field written, and whether the
 * current row's line has already ended. Separator, newline and value formatting come from
 * FormatSettings and SolvaVexFormatHelper.
 */
using System.ComponentModel;
using System.IO.Compression;
using System.Text;
using System.Windows;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Export;

namespace DebuggerShared.Visualizer.TracePoints.Exporters
{
    /// <summary>
    /// Enables exporting the content of a DataGridControl to a csv file.
    /// </summary>
    public class SolvaVexCsvExporter : ExporterBase
    {
        #region Members

        bool m_firstField;
        /// <summary>
        /// Index of the last field written on the current line; -1 means none yet, so gap filling
        /// starts from index 0.
        /// </summary>
        int m_lastFieldIndex;
        /// <summary>
        /// Keeps a single data row from being ended twice.
        /// </summary>
        bool m_dataRowClosed;

        public SolvaVexFormatSettings FormatSettings { get; private set; }
        #endregion

        #region Properties

        /// <summary>
        /// These re-declare base properties only to hide them from designers and IntelliSense;
        /// reads and writes go straight to the base.
        /// </summary>
        [Browsable( false )]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool ShowStatsInDetails 
        {
            get { return base.ShowStatsInDetails; }
            set { base.ShowStatsInDetails = value; }
        }

        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public int StatFunctionDepth
        {
            get { return base.StatFunctionDepth; }
            set { base.StatFunctionDepth = value; }
        }
        #endregion
        #region Constructor
        public SolvaVexCsvExporter( DataGridControl dataGridControl ) : base( dataGridControl )
        {
            FormatSettings = new SolvaVexFormatSettings();
        }
        #endregion


        #region Methods

        protected override void StartExport()
        {
            // Reset at the start of every export so one instance can export more than once.
            m_firstField = true;
            m_lastFieldIndex = -1;
        }
        
        protected override void EndHeader( ExportContext exportContext, System.Collections.Generic.IList<ExportColumn> columns )
        {
            // Headers of nested detail levels do not end the line.
            if( exportContext.DetailLevel != 0 ) return;

            WriteNewLine();
            m_firstField = true;
        }

        protected override void StartHeaderField( ExportContext exportContext, string headerValue )
        {
            if( m_firstField )
            {
                m_firstField = false;
            }
            else
            {
                WriteString( FormatSettings.Separator );
            }

            // Header text gets the same CSV formatting as data, treated as a string; an empty
            // result still leaves its separator written, keeping columns aligned.
            var localHeaderValue = SolvaVexFormatHelper.FormatCsvData( typeof( string ), headerValue,FormatSettings );
            if( string.IsNullOrEmpty( localHeaderValue ) )
                return;
            WriteString( localHeaderValue );
        }

        protected override void StartDataItem( ExportContext exportContext, object dataItem )
        {
            m_dataRowClosed = false;
        }

        protected override void EndDataItem( ExportContext exportContext, object dataItem )
        {
            if( m_dataRowClosed )
                return;

            WriteNewLine();
            m_firstField = true;
            m_lastFieldIndex = -1;
            m_dataRowClosed = true;
        }

        protected override void StartDataItemField( ExportContext exportContext, object fieldValue )
        {
            if( m_firstField )
            {
                m_firstField = false;
            }
            else
            {
                WriteString( FormatSettings.Separator );
            }
            // Skipped field indexes are filled with extra separators. Example: if the last index
            // written was 0 and the next is 3, one separator is written for the new field plus two
            // for indexes 1 and 2, so the value lands in the fourth column.
            for( int index = m_lastFieldIndex + 1; index < exportContext.FieldIndex; index++ )
            {
                WriteString( FormatSettings.Separator );
            }
            var localFieldValue = SolvaVexFormatHelper.FormatCsvData( null, (fieldValue), FormatSettings );
            if( !string.IsNullOrEmpty( localFieldValue ) )
                WriteString( localFieldValue );
            m_lastFieldIndex = exportContext.FieldIndex;
        }

        void WriteString( string outputString )
        {
            if( outputString == null )
                return;

            // Each string is encoded as UTF-16 little-endian without a byte order mark and written
            // straight to the stream.
            byte[] localBuffer = Encoding.Unicode.GetBytes( outputString );
            BaseStream.Write( localBuffer, 0, localBuffer.Length );
        }

        void WriteNewLine()
        {
            WriteString( FormatSettings.NewLine );
        }

        #endregion
    }
}
