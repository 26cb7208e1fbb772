Vue.createApp({
    setup() {
        const mainGridRef = Vue.ref(null);
        const mainModalRef = Vue.ref(null);
        const customerGroupIdRef = Vue.ref(null);
        const customerCategoryIdRef = Vue.ref(null);
        const manageContactModalRef = Vue.ref(null);
        const secondaryGridRef = Vue.ref(null);
        const contactUrl = '/api/customer-contacts';
        const editedContacts = new Set();
        let contactGrid, contactModal, customerId;

        const { state, handler } = useListPage({
            url: '/api/customers',
            title: 'Customer',
            blank: {
                id: 0, name: '', number: '', customerGroupId: null, customerCategoryId: null, description: '',
                street: '', city: '', state: '', zipCode: '', country: '',
                phoneNumber: '', faxNumber: '', emailAddress: '', website: '',
                whatsApp: '', linkedIn: '', facebook: '', instagram: '', twitterX: '', tikTok: ''
            },
            columns: [
                { title: 'Number', field: 'number' },
                { title: 'Name', field: 'name' },
                { title: 'Customer Group', field: 'customerGroupId' },
                { title: 'Customer Category', field: 'customerCategoryId' },
                { title: 'City', field: 'city' },
                { title: 'Phone Number', field: 'phoneNumber' },
                { title: 'Email', field: 'emailAddress' }
            ],
            gridRef: mainGridRef,
            modalRef: mainModalRef,
            lookups: {
                customerGroupId: ['/api/lookups/customer-groups', customerGroupIdRef],
                customerCategoryId: ['/api/lookups/customer-categories', customerCategoryIdRef]
            },
            buttons: {
                'Manage Contact': selected(customer => {
                    customerId = customer.id;
                    state.manageContactTitle = customer.name;
                    editedContacts.clear();
                    contactGrid.setData(`${contactUrl}?customerId=${customerId}`);
                    contactModal.show();
                })
            },
            extra: { manageContactTitle: '' }
        });

        // The customer's contacts are edited in their grid, then saved; a contact that the API refuses stays unsaved.
        const saveContacts = async () => {
            for (const row of editedContacts) {
                const contact = { ...row.getData(), customerId };
                const saved = await callApi(contact.id ? `${contactUrl}/${contact.id}` : contactUrl, contact.id ? 'PUT' : 'POST', contact);
                if (!saved) return;
                row.update(saved);
                editedContacts.delete(row);
            }
        };
        const deleteContact = async () => {
            const row = contactGrid.getSelectedRows()[0];
            if (!row) return alert('Please select a row first.');
            const { id, name } = row.getData();
            if (id && !(confirm(`Delete ${name}?`) && await callApi(`${contactUrl}/${id}`, 'DELETE'))) return;
            editedContacts.delete(row);
            row.delete();
        };

        Vue.onMounted(() => {
            contactModal = new bootstrap.Modal(manageContactModalRef.value);
            const editable = (title, field) => ({ title, field, editor: 'input' });
            contactGrid = createGrid(secondaryGridRef.value, [
                { title: 'Number', field: 'number' },
                editable('Name', 'name'),
                editable('Phone Number', 'phoneNumber'),
                editable('Email Address', 'emailAddress'),
                editable('Job Title', 'jobTitle'),
                editable('Description', 'description')
            ], {
                Add: () => contactGrid.addRow({}, true),
                Save: saveContacts,
                Delete: deleteContact
            }, { editTriggerEvent: 'dblclick' });
            contactGrid.on('cellEdited', cell => editedContacts.add(cell.getRow()));
        });

        return { mainGridRef, mainModalRef, customerGroupIdRef, customerCategoryIdRef, manageContactModalRef, secondaryGridRef, state, handler };
    }
}).mount('#app');
