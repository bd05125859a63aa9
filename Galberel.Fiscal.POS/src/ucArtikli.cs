/*
 * Shows the fiscal device's articles in an editable grid, lets the user edit them, and writes or
 * deletes them on the device. A read loop fetches one article code at a time from the device into
 * a list. The grid is bound to that list through a BindingSource. Save, Delete and Print work from
 * that list through the same binding. Writes run over the selected grid rows, stop at the first
 * non-OK device answer, and report through a single message box.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Galberel.Fiscal.Driver;
using Galberel.Fiscal.Driver.Interfaces;

namespace Galberel.Fiscal.POS
{
	public class ucArtikli : UserControl, IGalberelControl
	{
		private System.Windows.Forms.BindingSource bind;
		/// <summary>
		/// _list is the only store behind the grid. A List raises no change events, so every direct
		/// change to it is followed by bind.ResetBindings to refresh the grid.
		/// </summary>
		private List<Artikal> _list;
		private IGalberelFiskalniPrinter _printer;
		private System.Windows.Forms.Panel pCommand;
		private System.Windows.Forms.DataGridView dgMain;
		private System.Windows.Forms.Button btnReadFromFP;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox txtDo;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtOd;
		private System.Windows.Forms.ProgressBar pgMain;
		private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnNew;
        private System.Windows.Forms.Button btnDelete;
		/// <summary>
		/// Set while the read loop in btnReadFromFP_Click runs. A second click on the button clears
		/// it, and the loop stops at its next check.
		/// </summary>
		private bool readArtikli = false;
		private Button btnReadFromExcel;
		private Button btnPrint;
        private DataGridViewTextBoxColumn PLU;
        private DataGridViewTextBoxColumn Sifra;
        private DataGridViewTextBoxColumn Naziv;
        private DataGridViewTextBoxColumn JM;
        private DataGridViewTextBoxColumn Grupa;
        private DataGridViewComboBoxColumn Stopa;
        private DataGridViewTextBoxColumn Cijena;
        private DataGridViewTextBoxColumn Lager;        
        /// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

        public ucArtikli()
        {
            InitializeComponent();
            _printer = new Galberel.Fiscal.Driver.GalberelFiskalniPrinter();

            // btnSave and btnNew are wired here. InitializeComponent wires only Print, Delete and
            // the device read.
            this.btnSave.Click += new EventHandler(btnSave_Click);
            this.btnNew.Click += new EventHandler(btnNew_Click);

            bind = new System.Windows.Forms.BindingSource();
            // Fills the Stopa combo with every VrstePoreskihStopa value, so its cells can show and
            // accept the enum held in each Artikal's Stopa.
            DataGridViewComboBoxColumn c = (DataGridViewComboBoxColumn)this.dgMain.Columns["Stopa"];
            foreach (object o in Enum.GetValues(typeof(VrstePoreskihStopa)))
            {
                c.Items.Add(o);
            }
            // With auto-generation off, only the designer columns appear, each bound through its
            // DataPropertyName.
            dgMain.AutoGenerateColumns = false;
            _list = new List<Artikal>();
            bind.DataSource = _list;
            dgMain.DataSource = bind;
        }

		private void btnReadFromFP_Click(object sender, System.EventArgs e)
		{
			// The button caption doubles as the state flag. While reading, it shows the stop
			// caption, and a click during the loop reaches this branch through
			// Application.DoEvents.
			if (btnReadFromFP.Text == "Zaustavi čitanje")
			{
				readArtikli = false;
			}
			else
			{
				if (_printer != null)
				{
					btnReadFromFP.Text = "Zaustavi čitanje";
					Application.DoEvents();
					// Convert.ToInt32 throws on text that is not a whole number, and it does so
					// before the list is cleared. The range is inclusive: the defaults 1 and 10
					// read codes 1 through 10, making ten calls to the device.
					int sifra = Convert.ToInt32(txtOd.Text);
					this.readArtikli = true;
					pgMain.Minimum = sifra;
					pgMain.Maximum = Convert.ToInt32(txtDo.Text);
					_list.Clear();
					bind.ResetBindings(false);
					while (sifra >= pgMain.Minimum && sifra <= pgMain.Maximum && readArtikli)
					{
						pgMain.Value = sifra;
						Artikal art = _printer.CitajArtikal(sifra);
						// Codes that return no item or an item with an empty name are skipped, so
						// the grid lists only named items.
						if (art != null)
						{
							if (!string.IsNullOrEmpty(art.Naziv))
							{
								_list.Add(art);
								bind.ResetBindings(false);
							}
						}
						sifra++;
						Application.DoEvents();
					}
					this.readArtikli = false;
					btnReadFromFP.Text = "Čitaj artikle";
				}
			}
		}

        /// <summary>
        /// Maps the grid row to its Artikal by index and writes it to the device unchanged.
        /// </summary>
        private KasaOdgovor WriteRowItem(DataGridViewRow selectedRow)
        {
            Artikal art = (Artikal)bind[selectedRow.Index];
            return _printer.UpisiArtikal(art);
        }
        private KasaOdgovor DeleteRowItem(DataGridViewRow selectedRow)
        {
            Artikal art = (Artikal)bind[selectedRow.Index];
            // An item is cleared on the device by writing it back with price -1 and an empty name.
            // The empty name is also what btnDelete_Click uses to drop it from the list.
            art.Cijena = -1;
            art.Naziv = "";
            return _printer.UpisiArtikal(art);
        }

        /// <summary>
        /// Calls rowAction function for each selected row. 
        /// If the printer does not report success, operation stops and message is displayed
        /// otherwise actionCompleteMsg is displayed on finish.
        /// </summary>
        private delegate KasaOdgovor RowFunction(DataGridViewRow selectedRow);

        /// <summary>
        /// resp keeps the last device answer, and that answer is what ShowMessage reports. This
        /// holds both when all rows succeed and when the loop breaks at the first non-OK answer.
        /// </summary>
        private void ForAllRowsDo(RowFunction rowAction, string actionCompleteMsg)
        {
            if (bind.Count > 0)
            {
                KasaOdgovor resp = new KasaOdgovor();
                foreach (DataGridViewRow selectedRow in dgMain.SelectedRows)
                {
                    // The grid's new-row placeholder has an index equal to bind.Count, so it is
                    // never written. In that case resp keeps the previous row's answer.
                    if (selectedRow.Index < bind.Count)
                    {
                        resp = rowAction(selectedRow);
                    }
                    if (resp.VrstaOdgovora != VrsteOdgovora.OK) break;
                }
                ShowMessage(resp, actionCompleteMsg);
            }
        }

		private void btnSave_Click(object sender, EventArgs e)
		{
            ForAllRowsDo(new RowFunction(WriteRowItem), "Artikli spremljeni.");
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			bind.AddNew();
		}

        
        /// <summary>
        /// Prints every item in the list, not only the selected rows, as one non-fiscal text. Each
        /// item gives its name on one line, then its code, the first letter of its tax-rate enum
        /// name (E for E_Opca_poreska_stopa_PDV) and its price.
        /// </summary>
        private void btnPrint_Click(object sender, EventArgs e)
        {

            string s = "";
            List<Artikal> arts = (List<Artikal>)bind.DataSource;
            for (int i = 0; i < arts.Count; i++)
            {
                s += arts[i].Naziv + Environment.NewLine + arts[i].Sifra + " Stopa:" + arts[i].Stopa.ToString().Substring(0, 1) + " Cijena: " + arts[i].Cijena.ToString() + Environment.NewLine;
            }
            _printer.StampatiNefiskalniDokument(s);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Izbrisati artikle?", "UPOZORENJE", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                ForAllRowsDo(new RowFunction(DeleteRowItem), "Artikli izbrisani.");
                // Removes every item whose Naziv is empty. This includes each row DeleteRowItem
                // reached, even one whose write failed, because the name is cleared before the
                // device call.
                _list.RemoveAll(a => a.Naziv == "");
                bind.ResetBindings(false);
            }
        }

        /// <summary>
        /// Success shows actionCompleteMsg. Otherwise it shows the first entry of Odgovori as
        /// "Naziv: Vrijednost", or the response kind's name when there are no entries, with a
        /// warning icon.
        /// </summary>
        private void ShowMessage(KasaOdgovor odg, string actionCompleteMsg)
        {
            string msg = string.Empty;
            MessageBoxIcon icon = MessageBoxIcon.Information;
            if (odg.VrstaOdgovora == VrsteOdgovora.OK)
            {
                msg = actionCompleteMsg;
            }
            else
            {
                if (odg.Odgovori.Count > 0)
                {
                    msg = odg.Odgovori[0].Naziv + ": " + odg.Odgovori[0].Vrijednost.ToString();
                }
                else
                {
                    msg = odg.VrstaOdgovora.ToString();
                }
                icon = MessageBoxIcon.Warning;
            }
            MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.OK, icon);
        }


        #region IGalberelControl Members

        public bool CanClose()
        {
            return true;
        }

        /// <summary>
        /// Disposes the control and always reports success. CanClose never blocks closing.
        /// </summary>
        public bool Close()
        {
            this.Dispose();
            return true;
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if( components != null )
                    components.Dispose();
            }
            base.Dispose( disposing );
        }

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            this.pCommand = new System.Windows.Forms.Panel();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnReadFromExcel = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnNew = new System.Windows.Forms.Button();
            this.pgMain = new System.Windows.Forms.ProgressBar();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDo = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtOd = new System.Windows.Forms.TextBox();
            this.btnReadFromFP = new System.Windows.Forms.Button();
            this.dgMain = new System.Windows.Forms.DataGridView();
            this.PLU = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Sifra = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Naziv = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.JM = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Grupa = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Stopa = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.Cijena = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Lager = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pCommand.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgMain)).BeginInit();
            this.SuspendLayout();
            // 
            // pCommand
            // 
            this.pCommand.Controls.Add(this.btnPrint);
            this.pCommand.Controls.Add(this.btnReadFromExcel);
            this.pCommand.Controls.Add(this.btnDelete);
            this.pCommand.Controls.Add(this.btnSave);
            this.pCommand.Controls.Add(this.btnNew);
            this.pCommand.Controls.Add(this.pgMain);
            this.pCommand.Controls.Add(this.label2);
            this.pCommand.Controls.Add(this.txtDo);
            this.pCommand.Controls.Add(this.label1);
            this.pCommand.Controls.Add(this.txtOd);
            this.pCommand.Controls.Add(this.btnReadFromFP);
            this.pCommand.Dock = System.Windows.Forms.DockStyle.Top;
            this.pCommand.Location = new System.Drawing.Point(0, 0);
            this.pCommand.Name = "pCommand";
            this.pCommand.Size = new System.Drawing.Size(1479, 89);
            this.pCommand.TabIndex = 0;
            // 
            // btnPrint
            // 
            this.btnPrint.Location = new System.Drawing.Point(781, 18);
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Size = new System.Drawing.Size(74, 42);
            this.btnPrint.TabIndex = 27;
            this.btnPrint.Text = "Štampati";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnReadFromExcel
            // 
            this.btnReadFromExcel.Location = new System.Drawing.Point(679, 18);
            this.btnReadFromExcel.Name = "btnReadFromExcel";
            this.btnReadFromExcel.Size = new System.Drawing.Size(96, 42);
            this.btnReadFromExcel.TabIndex = 26;
            this.btnReadFromExcel.Text = "Učitaj iz Excela...";
            this.btnReadFromExcel.UseVisualStyleBackColor = true;
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(599, 18);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(74, 42);
            this.btnDelete.TabIndex = 25;
            this.btnDelete.Text = "Briši artikle";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(509, 18);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(84, 42);
            this.btnSave.TabIndex = 24;
            this.btnSave.Text = "Spremi izmjene";
            this.btnSave.UseVisualStyleBackColor = true;
            // 
            // btnNew
            // 
            this.btnNew.Location = new System.Drawing.Point(416, 18);
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(87, 42);
            this.btnNew.TabIndex = 23;
            this.btnNew.Text = "Novi artikal";
            this.btnNew.UseVisualStyleBackColor = true;
            // 
            // pgMain
            // 
            this.pgMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pgMain.Location = new System.Drawing.Point(0, 66);
            this.pgMain.Name = "pgMain";
            this.pgMain.Size = new System.Drawing.Size(1479, 23);
            this.pgMain.TabIndex = 21;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(164, 10);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(52, 14);
            this.label2.TabIndex = 19;
            this.label2.Text = "Do šifre:";
            // 
            // txtDo
            // 
            this.txtDo.Location = new System.Drawing.Point(168, 29);
            this.txtDo.MaxLength = 13;
            this.txtDo.Name = "txtDo";
            this.txtDo.Size = new System.Drawing.Size(114, 22);
            this.txtDo.TabIndex = 18;
            this.txtDo.Text = "10";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(37, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 14);
            this.label1.TabIndex = 17;
            this.label1.Text = "Od šifre:";
            // 
            // txtOd
            // 
            this.txtOd.Location = new System.Drawing.Point(41, 29);
            this.txtOd.MaxLength = 13;
            this.txtOd.Name = "txtOd";
            this.txtOd.Size = new System.Drawing.Size(114, 22);
            this.txtOd.TabIndex = 16;
            this.txtOd.Text = "1";
            // 
            // btnReadFromFP
            // 
            this.btnReadFromFP.Location = new System.Drawing.Point(325, 18);
            this.btnReadFromFP.Name = "btnReadFromFP";
            this.btnReadFromFP.Size = new System.Drawing.Size(85, 42);
            this.btnReadFromFP.TabIndex = 15;
            this.btnReadFromFP.Text = "Učitaj sa uređaja";
            this.btnReadFromFP.UseVisualStyleBackColor = true;
            this.btnReadFromFP.Click += new System.EventHandler(this.btnReadFromFP_Click);
            // 
            // dgMain
            // 
            this.dgMain.AllowUserToDeleteRows = false;
            this.dgMain.AllowUserToOrderColumns = true;
            this.dgMain.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgMain.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PLU,
            this.Sifra,
            this.Naziv,
            this.JM,
            this.Grupa,
            this.Stopa,
            this.Cijena,
            this.Lager});
            this.dgMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgMain.Location = new System.Drawing.Point(0, 89);
            this.dgMain.Name = "dgMain";
            this.dgMain.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgMain.Size = new System.Drawing.Size(1479, 515);
            this.dgMain.TabIndex = 11;
            // 
            // PLU
            // 
            this.PLU.DataPropertyName = "PLU";
            this.PLU.HeaderText = "PLU";
            this.PLU.MaxInputLength = 5;
            this.PLU.Name = "PLU";
            this.PLU.Width = 80;
            // 
            // Sifra
            // 
            this.Sifra.DataPropertyName = "Sifra";
            this.Sifra.HeaderText = "Sifra";
            this.Sifra.MaxInputLength = 13;
            this.Sifra.Name = "Sifra";
            this.Sifra.Width = 120;
            // 
            // Naziv
            // 
            this.Naziv.DataPropertyName = "Naziv";
            this.Naziv.HeaderText = "Naziv";
            this.Naziv.MaxInputLength = 36;
            this.Naziv.Name = "Naziv";
            this.Naziv.Width = 300;
            // 
            // JM
            // 
            this.JM.DataPropertyName = "JM";
            this.JM.HeaderText = "JM";
            this.JM.Name = "JM";
            // 
            // Grupa
            // 
            this.Grupa.DataPropertyName = "Grupa";
            this.Grupa.HeaderText = "Grupa";
            this.Grupa.MaxInputLength = 1;
            this.Grupa.Name = "Grupa";
            this.Grupa.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Grupa.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Stopa
            // 
            this.Stopa.DataPropertyName = "Stopa";
            this.Stopa.HeaderText = "Stopa";
            this.Stopa.Items.AddRange(new object[] {
            "E_Opca_poreska_stopa_PDV"});
            this.Stopa.Name = "Stopa";
            this.Stopa.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Stopa.Width = 200;
            // 
            // Cijena
            // 
            this.Cijena.DataPropertyName = "Cijena";
            this.Cijena.HeaderText = "Cijena";
            this.Cijena.MaxInputLength = 11;
            this.Cijena.Name = "Cijena";
            this.Cijena.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Cijena.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // Lager
            // 
            this.Lager.DataPropertyName = "Lager";
            this.Lager.HeaderText = "Lager";
            this.Lager.MaxInputLength = 11;
            this.Lager.Name = "Lager";
            this.Lager.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Lager.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // ucArtikli
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgMain);
            this.Controls.Add(this.pCommand);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Name = "ucArtikli";
            this.Size = new System.Drawing.Size(1479, 604);
            this.pCommand.ResumeLayout(false);
            this.pCommand.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgMain)).EndInit();
            this.ResumeLayout(false);

        }
		#endregion

	}
}
