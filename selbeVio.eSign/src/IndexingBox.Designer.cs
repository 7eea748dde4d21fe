using Microsoft.VisualBasic.CompilerServices;
using global::System.Collections.Generic;
using global::System.Collections.Specialized;
using System.ComponentModel;
using selbeVio.Common.BarcodeAnalysis;
using global::System.Diagnostics;
using selbeVio.Common.FormLibrary;
using selbeVio.Common.FormLibrary.Enumerations;
using selbeVio.Common.FormLibrary.Models;
using global::System.Drawing;
using global::System.Globalization;
using selbeVio.Common.ImageProcessing;
using global::System.Linq;
using global::System.Text;
using global::System.Text.RegularExpressions;
using global::System.Windows.Forms;

namespace selbeVio.eSign
{
	[global::Microsoft.VisualBasic.CompilerServices.DesignerGenerated()]
	public partial class IndexingBox : Form
	{
		private System.ComponentModel.IContainer components;
		internal Panel MultiValuePanel;
		internal TextBox AttributeValueTextBox;
		internal Label AttributeDescriptionLabel;
		internal Label AttributeDataTypeLabel;
		internal Button RemoveMultiValueButton;
		internal Button AddMultiValueButton;
		internal ListBox MultiValueListBox;
		internal Button AttributeOKButton;
		internal ErrorProvider HelpErrorProvider;
		internal CheckBox ApplyToAllCheckBox;
		internal Button CancelIndexButton;

		private int mCurrentPageIndex = 1;
		private int mCurrentAttributeSequence = 1;
		private int mCurrentAttributeIndex;
		private Package mPackage;

		[DebuggerNonUserCode()]
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing && components != null)
				{
					components.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		[DebuggerStepThrough()]
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(IndexingBox));
			this.MultiValuePanel = new Panel();
			this.MultiValueListBox = new ListBox();
			this.RemoveMultiValueButton = new Button();
			this.AddMultiValueButton = new Button();
			this.AttributeDataTypeLabel = new Label();
			this.AttributeDescriptionLabel = new Label();
			this.AttributeValueTextBox = new TextBox();
			this.HelpErrorProvider = new ErrorProvider(this.components);
			this.ApplyToAllCheckBox = new CheckBox();
			this.AttributeOKButton = new Button();
			this.CancelIndexButton = new Button();
			this.MultiValuePanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)this.HelpErrorProvider).BeginInit();
			this.SuspendLayout();
			//
			// MultiValuePanel
			//
			this.MultiValuePanel.Controls.Add(this.MultiValueListBox);
			this.MultiValuePanel.Controls.Add(this.RemoveMultiValueButton);
			this.MultiValuePanel.Controls.Add(this.AddMultiValueButton);
			this.MultiValuePanel.Location = new Point(27, 8);
			this.MultiValuePanel.Margin = new Padding(3, 4, 3, 4);
			this.MultiValuePanel.Name = "MultiValuePanel";
			this.MultiValuePanel.Size = new Size(406, 211);
			this.MultiValuePanel.TabIndex = 1;
			//
			// MultiValueListBox
			//
			this.MultiValueListBox.FormattingEnabled = true;
			this.MultiValueListBox.ItemHeight = 16;
			this.MultiValueListBox.Location = new Point(12, 97);
			this.MultiValueListBox.Margin = new Padding(3, 4, 3, 4);
			this.MultiValueListBox.Name = "MultiValueListBox";
			this.MultiValueListBox.SelectionMode = SelectionMode.MultiSimple;
			this.MultiValueListBox.Size = new Size(249, 100);
			this.MultiValueListBox.TabIndex = 3;
			//
			// RemoveMultiValueButton
			//
			this.RemoveMultiValueButton.Image = global::selbeVio.eSign.Properties.Resources.remove;
			this.RemoveMultiValueButton.ImageAlign = ContentAlignment.TopCenter;
			this.RemoveMultiValueButton.Location = new Point(282, 97);
			this.RemoveMultiValueButton.Margin = new Padding(3, 4, 3, 4);
			this.RemoveMultiValueButton.Name = "RemoveMultiValueButton";
			this.RemoveMultiValueButton.Size = new Size(81, 24);
			this.RemoveMultiValueButton.TabIndex = 2;
			this.RemoveMultiValueButton.Text = "Remove";
			this.RemoveMultiValueButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.RemoveMultiValueButton.UseVisualStyleBackColor = true;
			this.RemoveMultiValueButton.Click += new System.EventHandler(this.RemoveMultiValueButton_Click);
			//
			// AddMultiValueButton
			//
			this.AddMultiValueButton.AutoSize = true;
			this.AddMultiValueButton.Image = global::selbeVio.eSign.Properties.Resources.add;
			this.AddMultiValueButton.ImageAlign = ContentAlignment.TopCenter;
			this.AddMultiValueButton.Location = new Point(282, 40);
			this.AddMultiValueButton.Margin = new Padding(3, 4, 3, 4);
			this.AddMultiValueButton.Name = "AddMultiValueButton";
			this.AddMultiValueButton.Size = new Size(81, 26);
			this.AddMultiValueButton.TabIndex = 1;
			this.AddMultiValueButton.Text = "Add Value";
			this.AddMultiValueButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.AddMultiValueButton.UseVisualStyleBackColor = true;
			this.AddMultiValueButton.Click += new System.EventHandler(this.AddMultiValueButton_Click);
			//
			// AttributeDataTypeLabel
			//
			this.AttributeDataTypeLabel.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Italic, GraphicsUnit.Point, (byte)0);
			this.AttributeDataTypeLabel.ForeColor = Color.RoyalBlue;
			this.AttributeDataTypeLabel.Location = new Point(36, 73);
			this.AttributeDataTypeLabel.Name = "AttributeDataTypeLabel";
			this.AttributeDataTypeLabel.Size = new Size(348, 28);
			this.AttributeDataTypeLabel.TabIndex = 2;
			this.AttributeDataTypeLabel.Text = "(must be a )";
			//
			// AttributeDescriptionLabel
			//
			this.AttributeDescriptionLabel.AutoSize = true;
			this.AttributeDescriptionLabel.Location = new Point(35, 20);
			this.AttributeDescriptionLabel.Name = "AttributeDescriptionLabel";
			this.AttributeDescriptionLabel.Size = new Size(56, 16);
			this.AttributeDescriptionLabel.TabIndex = 0;
			this.AttributeDescriptionLabel.Text = "Enter the";
			//
			// AttributeValueTextBox
			//
			this.AttributeValueTextBox.Location = new Point(38, 49);
			this.AttributeValueTextBox.Margin = new Padding(3, 4, 3, 4);
			this.AttributeValueTextBox.Name = "AttributeValueTextBox";
			this.AttributeValueTextBox.Size = new Size(249, 20);
			this.AttributeValueTextBox.TabIndex = 1;
			this.AttributeValueTextBox.KeyDown += new KeyEventHandler(this.AttributeValueTextBox_KeyDown);
			//
			// HelpErrorProvider
			//
			this.HelpErrorProvider.ContainerControl = this;
			//
			// ApplyToAllCheckBox
			//
			this.ApplyToAllCheckBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			this.ApplyToAllCheckBox.AutoSize = true;
			this.ApplyToAllCheckBox.Location = new Point(39, 227);
			this.ApplyToAllCheckBox.Name = "ApplyToAllCheckBox";
			this.ApplyToAllCheckBox.Size = new Size(137, 20);
			this.ApplyToAllCheckBox.TabIndex = 5;
			this.ApplyToAllCheckBox.Text = "Apply to all documents";
			this.ApplyToAllCheckBox.UseVisualStyleBackColor = true;
			this.ApplyToAllCheckBox.CheckedChanged += new System.EventHandler(this.ApplyToAllCheckBox_CheckedChanged);
			//
			// AttributeOKButton
			//
			this.AttributeOKButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.AttributeOKButton.Image = global::selbeVio.eSign.Properties.Resources.ok_check;
			this.AttributeOKButton.ImageAlign = ContentAlignment.TopCenter;
			this.AttributeOKButton.Location = new Point(277, 227);
			this.AttributeOKButton.Margin = new Padding(3, 4, 3, 4);
			this.AttributeOKButton.Name = "AttributeOKButton";
			this.AttributeOKButton.Size = new Size(75, 24);
			this.AttributeOKButton.TabIndex = 4;
			this.AttributeOKButton.Text = "&OK";
			this.AttributeOKButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.AttributeOKButton.UseVisualStyleBackColor = true;
			this.AttributeOKButton.Click += new System.EventHandler(this.AttributeOKButton_Click);
			//
			// CancelIndexButton
			//
			this.CancelIndexButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.CancelIndexButton.DialogResult = DialogResult.Cancel;
			this.CancelIndexButton.Image = global::selbeVio.eSign.Properties.Resources.cancel;
			this.CancelIndexButton.ImageAlign = ContentAlignment.TopCenter;
			this.CancelIndexButton.Location = new Point(358, 228);
			this.CancelIndexButton.Name = "CancelIndexButton";
			this.CancelIndexButton.Size = new Size(75, 24);
			this.CancelIndexButton.TabIndex = 6;
			this.CancelIndexButton.Text = "&Cancel";
			this.CancelIndexButton.TextImageRelation = TextImageRelation.ImageBeforeText;
			this.CancelIndexButton.UseVisualStyleBackColor = true;
			//
			// IndexingBox
			//
			this.AutoScaleDimensions = new SizeF(6F, 16F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(449, 260);
			this.ControlBox = false;
			this.Controls.Add(this.CancelIndexButton);
			this.Controls.Add(this.ApplyToAllCheckBox);
			this.Controls.Add(this.AttributeDescriptionLabel);
			this.Controls.Add(this.AttributeDataTypeLabel);
			this.Controls.Add(this.AttributeOKButton);
			this.Controls.Add(this.AttributeValueTextBox);
			this.Controls.Add(this.MultiValuePanel);
			this.Font = new Font("Trebuchet MS", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.KeyPreview = true;
			this.Margin = new Padding(3, 4, 3, 4);
			this.Name = "IndexingBox";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Indexing - Form Description";
			this.Shown += new System.EventHandler(this.IndexingBox_Shown);
			this.KeyPress += new KeyPressEventHandler(this.IndexingBox_KeyPress);
			this.MultiValuePanel.ResumeLayout(false);
			this.MultiValuePanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)this.HelpErrorProvider).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
