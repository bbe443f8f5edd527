<?xml version="1.0"?>
<!-- Stand-in for Silverlight's .xaml build step: the partial class of a page, with a field for each
     x:Name and InitializeComponent, which loads the embedded .xaml and finds the named elements. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
  <xsl:output method="text"/>
  <xsl:param name="ns"/>
  <xsl:param name="uri"/>
  <xsl:template match="/*">
namespace <xsl:value-of select="$ns"/>
{
    public partial class <xsl:value-of select="substring-after(@x:Class, concat($ns, '.'))"/>
    {
<xsl:for-each select="//*[@x:Name]">        internal global::System.Windows.Controls.<xsl:value-of select="concat(local-name(), ' ', @x:Name)"/>;
</xsl:for-each>
        private bool _contentLoaded;

        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            global::System.Windows.Application.LoadComponent(this, new global::System.Uri("<xsl:value-of select="$uri"/>", global::System.UriKind.Relative));
<xsl:for-each select="//*[@x:Name]">            this.<xsl:value-of select="@x:Name"/> = ((global::System.Windows.Controls.<xsl:value-of select="local-name()"/>)(this.FindName("<xsl:value-of select="@x:Name"/>")));
</xsl:for-each>        }
    }
}
</xsl:template>
</xsl:stylesheet>
