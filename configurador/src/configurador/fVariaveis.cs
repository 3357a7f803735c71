/*
 * Windows Forms dialog with two labeled combo boxes, RPS and NFSe, and a Fecha button that closes
 * it. The combo boxes are public so that code outside the form can fill them or read them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace configurador
{
	public class fVariaveis : Form
	{
		public ComboBox cbNFSe;
		private Label label2;
		private Label label1;
		private Button btFecha;
		public ComboBox cbRPS;
		
		private System.ComponentModel.IContainer components = null;
    	
    	public fVariaveis()
    	{
    		//
    		// The InitializeComponent() call is required for Windows Forms designer support.
    		//
    		InitializeComponent();
    	}
    	
    	void BtFechaClick(object sender, EventArgs e)
    	{
    		this.Close();
    	}
    	
    	/// <summary>
    	/// Clean up any resources being used.
    	/// </summary>
    	protected override void Dispose(bool disposing)
    	{
    		// The designer container is released only when disposing managed resources, and never
    		// on the finalizer path.
    		if (disposing) {
    			if (components != null) {
    				components.Dispose();
    			}
    		}
    		base.Dispose(disposing);
    	}
    	
		private void InitializeComponent()
		{
			this.cbRPS = new System.Windows.Forms.ComboBox();
			this.btFecha = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.cbNFSe = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// cbRPS
			// 
			this.cbRPS.FormattingEnabled = true;
			this.cbRPS.Location = new System.Drawing.Point(77, 20);
			this.cbRPS.Name = "cbRPS";
			this.cbRPS.Size = new System.Drawing.Size(411, 24);
			this.cbRPS.TabIndex = 5;
			// 
			// btFecha
			// 
			this.btFecha.Location = new System.Drawing.Point(378, 103);
			this.btFecha.Name = "btFecha";
			this.btFecha.Size = new System.Drawing.Size(110, 30);
			this.btFecha.TabIndex = 36;
			this.btFecha.Text = "Fecha";
			this.btFecha.UseVisualStyleBackColor = true;
			this.btFecha.Click += new System.EventHandler(this.BtFechaClick);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 20);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(63, 23);
			this.label1.TabIndex = 37;
			this.label1.Text = "RPS";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 50);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(63, 23);
			this.label2.TabIndex = 39;
			this.label2.Text = "NFSe";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cbNFSe
			// 
			this.cbNFSe.FormattingEnabled = true;
			this.cbNFSe.Location = new System.Drawing.Point(77, 50);
			this.cbNFSe.Name = "cbNFSe";
			this.cbNFSe.Size = new System.Drawing.Size(411, 24);
			this.cbNFSe.TabIndex = 38;
			// 
			// fVariaveis
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(500, 145);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.cbNFSe);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.btFecha);
			this.Controls.Add(this.cbRPS);
			this.Name = "fVariaveis";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Variáveis para Formatação";
			this.ResumeLayout(false);
		}
    	}
}
